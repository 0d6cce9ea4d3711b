// Stand-in for the phone host: starts the app as the platform project does, then answers its dialogs from standard input.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using TrackerApp;
using TrackerApp.Host;
using Xamarin.Forms;

var input = new BlockingCollection<string>();
var reader = new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        input.Add(line.Trim());
    }
    input.CompleteAdding();
}) { IsBackground = true };

HostPlatform.Init(() => input.TryTake(out var answer, Timeout.Infinite) ? answer : null);
reader.Start();

var app = new App();
app.MainPage.IsPlatformEnabled = true;
app.SendStart();
app.MainPage.SendAppearing();
var tabs = (TabbedPage)((NavigationPage)app.MainPage).RootPage;
Console.WriteLine("tabs: " + string.Join(", ", tabs.Children.Select(page => page.Title)));

while (!input.IsAddingCompleted)
{
    Thread.Sleep(200);
}
