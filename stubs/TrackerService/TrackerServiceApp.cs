// Stand-in for the online tracks web service (under /TrackerService) and the legacy upload site (at the root): accounts, tokens and tracks in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace TrackerService
{
    /// <summary>
    /// Builds the stand-in on 127.0.0.1. Each built app has its own data; the two sites share its
    /// accounts. Start it with StartAsync and read the bound address from Urls.
    /// </summary>
    public static class TrackerServiceApp
    {
        public const string SharingUser = "sharing_service@tracker-service.example";
        public const string SharingPassword = "SHARING_SERVICE_PASSWORD";

        public static WebApplication Build(int port)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            builder.Logging.ClearProviders();
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            var app = builder.Build();

            var sync = new object();
            var accounts = new Dictionary<string, RegisterModel>(StringComparer.OrdinalIgnoreCase)
            {
                [SharingUser] = new RegisterModel { Email = SharingUser, Password = SharingPassword }
            };
            var tokens = new Dictionary<string, string>();
            var sessions = new Dictionary<string, string>();
            var tracks = new List<StoredTrack>();
            var gpxFiles = new List<(string Owner, string WorkoutType, byte[] Data)>();
            var nextId = 1;

            // The account a bearer token belongs to, or null.
            string Owner(HttpRequest request)
            {
                var header = request.Headers.Authorization.ToString();
                lock (sync)
                {
                    return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                        && tokens.TryGetValue(header.Substring(7).Trim(), out var email) ? email : null;
                }
            }

            IResult Store(HttpRequest request, TrackModel model, Func<int, IResult> answer)
            {
                var owner = Owner(request);
                if (owner == null)
                {
                    return Results.Unauthorized();
                }

                lock (sync)
                {
                    var track = new StoredTrack { Id = nextId++, Owner = owner, Model = model };
                    tracks.Add(track);
                    return answer(track.Id);
                }
            }

            var api = app.MapGroup("/TrackerService");
            api.MapPost("/Token", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                lock (sync)
                {
                    if (form["grant_type"] != "password" || !accounts.TryGetValue(form["username"].ToString(), out var account) || account.Password != form["password"])
                    {
                        return Results.BadRequest(new { error = "invalid_grant" });
                    }

                    var token = Guid.NewGuid().ToString("N");
                    tokens[token] = account.Email;
                    return Results.Json(new { access_token = token, token_type = "bearer" });
                }
            });
            api.MapPost("/api/Account/Register", (RegisterModel model) =>
            {
                lock (sync)
                {
                    if (string.IsNullOrEmpty(model.Email) || string.IsNullOrEmpty(model.Password) || model.Password != model.ConfirmPassword || accounts.ContainsKey(model.Email))
                    {
                        return Results.BadRequest();
                    }

                    accounts[model.Email] = model;
                    return Results.Ok();
                }
            });
            api.MapGet("/api/Account/AccountInfo", (HttpRequest request) =>
            {
                var owner = Owner(request);
                if (owner == null)
                {
                    return Results.Unauthorized();
                }

                lock (sync)
                {
                    var account = accounts[owner];
                    return Results.Json(new { account.Email, account.FirstName, account.LastName });
                }
            });
            api.MapPost("/api/Account/Logout", (HttpRequest request) =>
            {
                if (Owner(request) == null)
                {
                    return Results.Unauthorized();
                }

                lock (sync)
                {
                    tokens.Remove(request.Headers.Authorization.ToString().Substring(7).Trim());
                }

                return Results.Ok();
            });
            api.MapPost("/api/Track/UploadTracks", (HttpRequest request, TrackModel model) => Store(request, model, id => Results.Ok()));
            api.MapPost("/api/Track/ShareTrack", (HttpRequest request, TrackModel model) =>
                Store(request, model, id => Results.Text($"{request.Scheme}://{request.Host}/TrackerService/Track/Shared/{id}")));
            api.MapGet("/api/Track", (HttpRequest request) =>
            {
                var owner = Owner(request);
                if (owner == null)
                {
                    return Results.Unauthorized();
                }

                lock (sync)
                {
                    return Results.Json(tracks.Where(t => t.Owner == owner).Select(t => Summary(t, false)).ToList());
                }
            });
            api.MapGet("/api/Track/{id:int}", (HttpRequest request, int id) =>
            {
                var owner = Owner(request);
                if (owner == null)
                {
                    return Results.Unauthorized();
                }

                lock (sync)
                {
                    var track = tracks.FirstOrDefault(t => t.Id == id && t.Owner == owner);
                    return track == null ? Results.NotFound() : Results.Json(Summary(track, true));
                }
            });
            api.MapDelete("/api/Track/{id:int}", (HttpRequest request, int id) =>
            {
                var owner = Owner(request);
                if (owner == null)
                {
                    return Results.Unauthorized();
                }

                lock (sync)
                {
                    return tracks.RemoveAll(t => t.Id == id && t.Owner == owner) > 0 ? Results.Ok() : Results.NotFound();
                }
            });

            // The legacy site: success is a redirect away from the posted page, refusal is the page again.
            app.MapGet("/", () => Results.Content("<html><body>Home</body></html>", "text/html"));
            app.MapGet("/Workouts", () => Results.Content("<html><body>Workouts</body></html>", "text/html"));
            app.MapPost("/Login", async (HttpContext context) =>
            {
                var form = MultipartBody.Read(await ReadBody(context.Request), context.Request.ContentType);
                var email = form.TryGetValue("Email", out var e) ? Encoding.UTF8.GetString(e) : string.Empty;
                var password = form.TryGetValue("Password", out var p) ? Encoding.UTF8.GetString(p) : null;
                lock (sync)
                {
                    if (!accounts.TryGetValue(email, out var account) || account.Password != password)
                    {
                        return Results.Content("<html><body>Login</body></html>", "text/html");
                    }

                    var session = Guid.NewGuid().ToString("N");
                    sessions[session] = account.Email;
                    context.Response.Cookies.Append("session", session, new CookieOptions { Path = "/" });
                    return Results.Redirect("/");
                }
            });
            app.MapPost("/Upload/Manual", async (HttpContext context) =>
            {
                var form = MultipartBody.Read(await ReadBody(context.Request), context.Request.ContentType);
                lock (sync)
                {
                    if (!sessions.TryGetValue(context.Request.Cookies["session"] ?? string.Empty, out var owner) || !form.TryGetValue("gpx_file", out var gpx) || !IsGpx(gpx))
                    {
                        return Results.Content("<html><body>Upload</body></html>", "text/html");
                    }

                    gpxFiles.Add((owner, form.TryGetValue("workout_type", out var type) ? Encoding.UTF8.GetString(type) : null, gpx));
                    return Results.Redirect("/Workouts");
                }
            });

            return app;
        }

        static async System.Threading.Tasks.Task<byte[]> ReadBody(HttpRequest request)
        {
            using (var stream = new MemoryStream())
            {
                await request.Body.CopyToAsync(stream);
                return stream.ToArray();
            }
        }

        static bool IsGpx(byte[] data)
        {
            try
            {
                using (var stream = new MemoryStream(data))
                {
                    return XDocument.Load(stream).Root.Name.LocalName == "gpx";
                }
            }
            catch (System.Xml.XmlException)
            {
                return false;
            }
        }

        /// <summary>
        /// The track as the app reads it: totals from its points. TotalTime is the span between the
        /// first and the last point that carry a time; UtcDate is StartTime as a UTC instant, or the
        /// first point's time when no StartTime was sent. Calories are not known here, so 0.
        /// </summary>
        static object Summary(StoredTrack track, bool withPoints)
        {
            var points = (track.Model.Points ?? new List<PointModel>()).ToList();
            var distance = 0.0;
            decimal climb = 0, descent = 0;
            for (var i = 1; i < points.Count; i++)
            {
                distance += Haversine(points[i - 1], points[i]);
                var rise = points[i].Elevation - points[i - 1].Elevation;
                climb += Math.Max(rise, 0);
                descent += Math.Max(-rise, 0);
            }

            var times = points.Select(p => ParseUtc(p.TimeUtc)).Where(t => t.HasValue).Select(t => t.Value).ToList();
            var totalTime = times.Count > 1 ? times.Last() - times.First() : TimeSpan.Zero;
            var start = track.Model.StartTime != default ? track.Model.StartTime.ToUniversalTime() : times.FirstOrDefault();
            return new
            {
                track.Id,
                UtcDate = DateTime.SpecifyKind(start, DateTimeKind.Utc).ToString("o", CultureInfo.InvariantCulture),
                track.Model.Description,
                track.Model.TrackType,
                Distance = (decimal)distance,
                TotalTime = totalTime,
                TotalTimeInSeconds = (decimal)totalTime.TotalSeconds,
                AverageSpeed = totalTime.TotalHours > 0 ? (decimal)(distance / totalTime.TotalHours) : 0,
                TotalClimb = climb,
                TotalDescent = descent,
                Calories = 0,
                Points = withPoints ? points : null
            };
        }

        static DateTime? ParseUtc(string text) =>
            DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var time) ? time : null;

        /// <summary>
        /// Great-circle distance in km.
        /// </summary>
        static double Haversine(PointModel a, PointModel b)
        {
            double Rad(decimal degrees) => (double)degrees * Math.PI / 180;
            var h = Math.Pow(Math.Sin(Rad(b.Latitude - a.Latitude) / 2), 2)
                + Math.Cos(Rad(a.Latitude)) * Math.Cos(Rad(b.Latitude)) * Math.Pow(Math.Sin(Rad(b.Longitude - a.Longitude) / 2), 2);
            return 2 * 6371 * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }

        public class RegisterModel
        {
            public string Email { get; set; }
            public string Password { get; set; }
            public string ConfirmPassword { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
        }

        public class PointModel
        {
            public decimal Longitude { get; set; }
            public decimal Latitude { get; set; }
            public string TimeUtc { get; set; }
            public decimal Elevation { get; set; }
        }

        public class TrackModel
        {
            public DateTime StartTime { get; set; }
            public DateTime StopTime { get; set; }
            public string TrackType { get; set; }
            public string Description { get; set; }
            public List<PointModel> Points { get; set; }
        }

        class StoredTrack
        {
            public int Id { get; set; }
            public string Owner { get; set; }
            public TrackModel Model { get; set; }
        }
    }
}
