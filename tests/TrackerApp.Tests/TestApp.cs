using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Services;
using TrackerApp.Core;
using TrackerApp.Host;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TrackerApp.Tests
{
    /// <summary>
    /// Brings the app up as the host does, in a data folder of its own, with a fresh GPS device;
    /// dialogs take their answers from a queue (none left: cancel) and what the app prints is kept.
    /// </summary>
    public sealed class TestApp : IDisposable
    {
        static readonly ConcurrentQueue<string> answers = new ConcurrentQueue<string>();
        readonly StringWriter output = new StringWriter();
        readonly TextWriter console = Console.Out;

        static TestApp()
        {
            HostPlatform.Init(() => answers.TryDequeue(out var answer) ? answer : null);
        }

        public TestApp()
        {
            answers.Clear();
            while (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                PopupNavigation.Instance.PopAsync();
            }
            Folder = Directory.CreateTempSubdirectory("trackerapp").FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
            CrossGeolocator.Current = new GeolocatorImplementation();
            Console.SetOut(output);
        }

        public string Folder { get; }

        public App App { get; private set; }

        public string Printed => output.ToString();

        public TestApp Start()
        {
            App = new App();
            App.MainPage.IsPlatformEnabled = true;
            App.SendStart();
            App.MainPage.SendAppearing();
            return this;
        }

        public static T Resolve<T>() => Container.Resolve<T>();

        public static void Answer(params string[] lines)
        {
            foreach (var line in lines)
            {
                answers.Enqueue(line);
            }
        }

        /// <summary>
        /// Writes a GPS track file for the GPS stand-in and points it there, one fix every
        /// intervalMs, with no movement threshold (the tracks' fixes stand still or lie a few meters apart).
        /// </summary>
        public void UseTrack(int intervalMs, params string[] fixes)
        {
            var path = Path.Combine(Folder, "track.txt");
            File.WriteAllLines(path, fixes);
            Environment.SetEnvironmentVariable("TRACKER_GPS_TRACK", path);
            Environment.SetEnvironmentVariable("TRACKER_GPS_INTERVAL_MS", intervalMs.ToString());
            Xamarin.Essentials.Preferences.Set("MovementThreshold", 0);
        }

        public static void WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            var deadline = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, "timed out");
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            Console.SetOut(console);
            Environment.SetEnvironmentVariable("TRACKER_GPS_TRACK", null);
        }
    }
}
