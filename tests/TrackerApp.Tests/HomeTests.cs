/*
 * Tests that drive the start tabs and the home screen through their view models. Each test builds
 * a TestApp, writes the "Version" preference and starts the app, then runs commands and checks
 * view-model properties, settings and the console output that the test app collects. OpenHome goes
 * in the way a user would, through the start page's StartCommand, and hands back the model bound
 * to the newest modal page. Answers to prompts are queued with TestApp.Answer before the command
 * that asks them, and they are used in the order given.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using TrackerApp.Core;
using TrackerApp.Data;
using TrackerApp.Interfaces;
using TrackerApp.Models;
using TrackerApp.ViewModels;
using TrackerApp.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xunit;
using static TrackerApp.Tests.RecordingTests;

namespace TrackerApp.Tests
{
    public class HomeTests
    {
        /// <summary>
        /// The view model bound to the first tab of the resolved TabbedPage. It is read again on
        /// each use, so it always reflects the running app.
        /// </summary>
        static StartViewModel StartPage => (StartViewModel)TestApp.Resolve<TabbedPage>().Children[0].BindingContext;

        internal static HomeViewModel OpenHome(string type)
        {
            StartPage.StartCommand.Execute(type);
            return (HomeViewModel)Application.Current.MainPage.Navigation.ModalStack.Last().BindingContext;
        }

        [Fact]
        public void HomeShowsAStatusLinePerType()
        {
            using var test = new TestApp();
            // This is written before Start, so the value is already stored when the app starts up.
            Preferences.Set("Version", "1");
            var database = new TrackerDatabase();
            // Both workouts are put straight into the database before the app starts. The status
            // line names the later start date, Mar 05, and not Jan 10.
            database.Connection.Insert(new Workout { Type = WorkoutType.Cycling, StartTime = new DateTime(2024, 3, 5, 8, 0, 0) });
            database.Connection.Insert(new Workout { Type = WorkoutType.Cycling, StartTime = new DateTime(2024, 1, 10, 8, 0, 0) });
            test.Start();

            Assert.Equal("No workouts started", StartPage.WalkingStatus);
            Assert.Equal("Last workout on Mar 05", StartPage.CyclingStatus);
            // "0" opens the Running home. Starting a workout there changes only the Running line,
            // and the Walking line stays as it was.
            OpenHome("0").StartWorkoutCommand.Execute(null);
            Assert.Equal("Workout in progress ...", StartPage.RunningStatus);
            Assert.Equal("No workouts started", StartPage.WalkingStatus);
        }

        [Fact]
        public void TappingATypeOpensHomeViewForIt()
        {
            using var test = new TestApp();
            Preferences.Set("Version", "1");
            test.Start();

            StartPage.StartCommand.Execute("0");

            var view = Assert.IsType<HomeView>(Application.Current.MainPage.Navigation.ModalStack.Single());
            var home = Assert.IsType<HomeViewModel>(view.BindingContext);
            // The page's binding context is the same instance the container hands out, so other
            // tests can reach the open home screen by resolving HomeViewModel.
            Assert.Same(TestApp.Resolve<HomeViewModel>(), home);
            Assert.Equal("Running", home.WorkoutTypeDesc);
            Assert.Same(view.Map, home.WorkoutViewModel.Map);
        }

        [Fact]
        public void TypeAndMapTypeAreChosenAndTheLiveMapFitsTheRoute()
        {
            using var test = new TestApp();
            Preferences.Set("Version", "1");
            // In each fix string the first two fields are latitude and longitude, as the centre
            // checks below confirm.
            test.UseTrack(40, "50,14,100,10,2", "50.0003,14,100,10,2", "50.0003,14.0004,100,10,2");
            test.Start();
            // This returns a counter that is polled after the workout starts, so the live map is
            // opened only once all three fixes are recorded.
            var recorded = CountFixes();
            var home = OpenHome("0");
            var settings = TestApp.Resolve<ISettings>();

            // The two answers are used in order: "Cycling" goes to the type picker and "Satellite"
            // to the map-type picker. Swapping the two Execute calls would give each picker the
            // wrong answer.
            TestApp.Answer("Cycling", "Satellite");
            home.SelectWorkoutTypeCommand.Execute(null);
            home.WorkoutViewModel.SelectMapTypeCommand.Execute(null);
            Assert.Equal("fas-bicycle", home.Icon);
            Assert.Equal("Cycling", home.WorkoutTypeDesc);
            Assert.Equal(WorkoutType.Cycling, settings.WorkoutType);
            Assert.Equal(MapType.Satellite, home.WorkoutViewModel.Map.MapType);
            Assert.Equal("Satellite", settings.MapType);

            home.StartWorkoutCommand.Execute(null);
            TestApp.WaitFor(() => recorded() == 3);
            home.LiveMapCommand.Execute(null);

            var page = (NavigationPage)Application.Current.MainPage.Navigation.ModalStack.Last();
            var map = Assert.IsType<MapView>(page.CurrentPage).FindByName<Map>("map");
            Assert.Equal(MapType.Satellite, map.MapType);
            Assert.Equal(3, Assert.IsType<Polyline>(map.MapElements.Single()).Geopath.Count);
            // The centre is the middle of the fixes' bounding box: (50 + 50.0003) / 2 = 50.00015
            // and (14 + 14.0004) / 2 = 14.0002. 0.0003° of latitude is about 33 m, and 0.0004° of
            // longitude at 50° N is about 29 m.
            Assert.Equal(50.00015, map.VisibleRegion.Center.Latitude, 9);
            Assert.Equal(14.0002, map.VisibleRegion.Center.Longitude, 9);
            // half the diagonal of 33 m x 29 m
            Assert.InRange(map.VisibleRegion.Radius.Meters, 21.5, 22.5);
        }

        /// <summary>
        /// With OK and Cancel, "y" gives true and "n" gives false. An alert with only OK gives true
        /// whatever the answer is. The printed line shows which buttons were offered.
        /// </summary>
        [Theory]
        [InlineData(true, "y", true, "[OK/Cancel]")]
        [InlineData(true, "n", false, "[OK/Cancel]")]
        [InlineData(false, "n", true, "[OK]")]
        public async Task DialogAnswersItsCaller(bool hasCancel, string answer, bool expected, string buttons)
        {
            using var test = new TestApp();
            Preferences.Set("Version", "1");
            test.Start();

            TestApp.Answer(answer);

            Assert.Equal(expected, await TestApp.Resolve<IDialogMessage>().DisplayAlert("Title", "Message", hasCancel));
            Assert.Contains("alert: Title: Message " + buttons, test.Printed);
        }

        [Fact]
        public async Task AnUnreachableServiceGivesFalseOrNullAfterTheErrorAlert()
        {
            using var test = new TestApp();
            Preferences.Set("Version", "1");
            // Binding to port 0 makes the system pick a free port. Stopping the listener at once
            // leaves nothing listening there, so every call to that address is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Environment.SetEnvironmentVariable("TRACKER_SERVICE_URL", $"http://127.0.0.1:{port}/TrackerService");
            test.Start();
            // Environment variables belong to the whole process, so this one is cleared right
            // after Start to keep it out of later tests.
            Environment.SetEnvironmentVariable("TRACKER_SERVICE_URL", null);
            var service = TestApp.Resolve<IOnlineTracksService>();
            var retries = 0;

            // The first answer goes to the OK-only error alert from Login, which returns false
            // anyway. The "y" accepts the retry prompt from GetWorkouts, which runs the callback
            // once and still ends with null.
            TestApp.Answer("n", "y");

            Assert.False(await service.Login("walker@example.com", "secret"));
            Assert.Null(await service.GetWorkouts(() => retries++));
            Assert.Equal(1, retries);
            Assert.Contains("alert: Connection error: The service couldn't be reached. Check your internet connection and try again. [OK]", test.Printed);
            Assert.Contains("alert: Connection error: The service couldn't be reached. Do you want to try again? [OK/Cancel]", test.Printed);
        }
    }
}
