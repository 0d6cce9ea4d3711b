// Stand-in for the online tracks web service and the legacy upload site: starts both on 127.0.0.1 (port from the first argument, 0 = any free port).
using System;
using System.Linq;
using Microsoft.Extensions.Hosting;
using TrackerService;

var app = TrackerServiceApp.Build(args.Length > 0 ? int.Parse(args[0]) : 0);
await app.StartAsync();
Console.WriteLine($"listening on {app.Urls.First()}");
await app.WaitForShutdownAsync();
