/*
 * Drives the tracker app end to end through TestApp to check recording, saving, restoring,
 * listing, details, actions and stats of workouts. Each test seeds preferences, GPS fixes or
 * stored workouts first, because that data has to exist when the app starts. Then it starts the
 * app, taps commands on view models resolved from it and asserts on the modal stack, the popup
 * stack, the rendered controls and the database. Route supplies a fixed four-point workout whose
 * figures the details and stats assertions are worked out from.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text.RegularExpressions;
using Microcharts.Forms;
using Rg.Plugins.Popup.Services;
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
using Point = TrackerApp.Models.Point;

namespace TrackerApp.Tests
{
    public class WorkoutsTests
    {
        /// <summary>
        /// The modal stack of the current main page, read fresh on each access; index 0 is the
        /// first modal pushed.
        /// </summary>
        static IReadOnlyList<Page> Modals => Application.Current.MainPage.Navigation.ModalStack;

        /// <summary>
        /// Checks CanExecute before executing, so a disabled command fails the test here instead of
        /// doing nothing.
        /// </summary>
        static void Tap(Command command, object parameter = null)
        {
            Assert.True(command.CanExecute(parameter));
            command.Execute(parameter);
        }

        /// <summary>
        /// Walks the logical tree depth-first and yields each child before its own descendants; the
        /// root element itself is not included.
        /// </summary>
        static IEnumerable<Element> All(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(child => All(child).Prepend(child));

        /// <summary>
        /// A label with FormattedText is read as the concatenation of its spans' texts, so split
        /// figures such as "Distance: " plus a value match as one string.
        /// </summary>
        static List<string> Texts(Page page) =>
            All(page).OfType<Label>().Select(l => l.FormattedText == null ? l.Text : string.Concat(l.FormattedText.Spans.Select(s => s.Text))).ToList();

        /// <summary>
        /// Builds count comma-separated fixes whose latitude rises by 0.0001 and altitude by 1 per
        /// fix, for example "47.0002,8.0,402,2.5,5" for i = 2.
        /// </summary>
        static string[] Fixes(int count) =>
            Enumerable.Range(0, count).Select(i => $"47.{i:0000},8.0,{400 + i},2.5,5").ToArray();

        // Splits of 1.0008 km in 6 and 5 min, then 0.5004 km in 2 min.
        static Workout Route(DateTime start, WorkoutType type = WorkoutType.Running)
        {
            // Each tuple is latitude, minutes after start, altitude in metres and speed in m/s.
            // Latitude steps of 0.009 and 0.0045 degrees give the split distances, and 2.5 to 5
            // m/s become 9 to 18 km/h on the speed chart.
            var points = new[] { (47.0, 0, 400, 2.5), (47.009, 6, 410, 3), (47.018, 11, 430, 4), (47.0225, 13, 425, 5) };
            // The summary figures are set directly rather than derived from the points; the
            // details assertions read Distance 2501, MaxElevation 430 and TotalClimb 30 from here.
            var workout = new Workout { Type = type, StartTime = start, StopTime = start.AddMinutes(13), Duration = TimeSpan.FromMinutes(13), Distance = 2501, AverageSpeed = 11.54, MaxSpeed = 18, MinElevation = 400, MaxElevation = 430, TotalClimb = 30, TotalDescend = 5, Calories = 150 };
            workout.Points.AddRange(points.Select(p => new Point { Latitude = p.Item1, Longitude = 8, DateTime = start.AddMinutes(p.Item2), Altitude = p.Item3, Speed = p.Item4 }));
            return workout;
        }

        /// <summary>
        /// Writes through a separate TrackerDatabase so the workout is already stored when the app
        /// later starts and loads its list.
        /// </summary>
        static Workout Store(Workout workout)
        {
            new Repository<Workout>(new TrackerDatabase()).Add(workout);
            return workout;
        }

        static string ExportedGpx(Action export)
        {
            var store = IsolatedStorageFile.GetUserStoreForApplication();
            // Old exports are deleted first so that Single below finds exactly the file this
            // export wrote; zero files or more than one fail the test.
            Array.ForEach(store.GetFileNames("workout_*.gpx"), store.DeleteFile);
            export();
            var name = store.GetFileNames("workout_*.gpx").Single();
            using var reader = new System.IO.StreamReader(store.OpenFile(name, System.IO.FileMode.Open));
            return reader.ReadToEnd();
        }

        [Fact]
        public void StopAndSaveStoresTheWorkoutFirstInTheListAndOpensItsDetails()
        {
            using var test = new TestApp();
            Preferences.Set("Version", "1");
            // Six fixes, so the recording can be awaited until it holds exactly six points.
            test.UseTrack(30, Fixes(6));
            test.Start();
            // The parameter "2" is the choice the later assertion expects to come back as
            // WorkoutType.Walking.
            Tap(TestApp.Resolve<StartViewModel>().StartCommand, "2");
            var home = TestApp.Resolve<HomeViewModel>();
            Tap(home.StartWorkoutCommand);
            TestApp.WaitFor(() => home.WorkoutViewModel.Points.Count == 6);

            // TestApp.Answer is called before each tap that is expected to prompt, so the prompt
            // gets the prepared reply.
            TestApp.Answer("y");
            Tap(home.PauseWorkoutCommand);
            var gpx = ExportedGpx(() => Tap(home.ExportWorkoutCommand));
            Assert.Equal(6, Regex.Matches(gpx, "<trkpt").Count);
            // GPX time is the first point's timestamp in UTC with a Z suffix and whole seconds.
            Assert.Contains($"<time>{home.WorkoutViewModel.Points[0].Timestamp.UtcDateTime:yyyy-MM-ddTHH:mm:ss}Z</time>", gpx);
            TestApp.Answer("y");
            // With a workout running, StartWorkoutCommand takes the stop-and-save path, which
            // pushes the details on top of the home view, so two modals are expected.
            Tap(home.StartWorkoutCommand);

            var list = TestApp.Resolve<WorkoutListViewModel>();
            TestApp.WaitFor(() => Modals.Count == 2);
            var details = (WorkoutDetailsView)((NavigationPage)Modals[1]).CurrentPage;
            Assert.Same(list.Workouts[0], details.BindingContext);
            var stored = TestApp.Resolve<IRepository<Workout>>().GetAll().Single();
            Assert.Equal((WorkoutType.Walking, 6), (stored.Type, stored.Points.Count));
            Assert.Equal(stored.Id, ((Workout)list.Workouts[0].Workout).Id);
            // After the save the workout snapshot kept in settings has no points left.
            Assert.Empty(TestApp.Resolve<ISettings>().Workout.Points);

            Tap(home.StartWorkoutCommand);
            TestApp.Answer("y");
            Tap(home.StartWorkoutCommand);
            // Stopping a workout with no points raises the save warning; the list is then still
            // expected to hold two entries.
            TestApp.WaitFor(() => test.Printed.Contains("alert: Save Warning: Your workout doesn't have any tracking points"));
            Assert.Equal(2, list.Workouts.Count);
        }

        [Fact]
        public void UnsavedWorkoutFromTheSnapshotIsRestoredAndResumedAtStart()
        {
            using var test = new TestApp();
            Preferences.Set("Version", "1");
            // The start lies 13 minutes back, so a duration of at least 13 minutes shows the clock
            // resumed from the snapshot's start, not from app launch.
            var start = DateTime.Now.AddMinutes(-13);
            var snapshot = Route(start, WorkoutType.Cycling);
            // The snapshot is serialized before Start so the app finds an unsaved workout on
            // launch.
            new Settings().SerializeWorkout(snapshot);

            test.Start();

            var workout = TestApp.Resolve<WorkoutViewModel>();
            Assert.Equal((2501.0, start), (workout.Distance, workout.Started));
            Assert.Equal(snapshot.Points.Select(p => (p.Latitude, p.Altitude, p.Speed, p.DateTime)), workout.Points.Select(p => (p.Latitude, p.Altitude, p.Speed, p.Timestamp.DateTime)));
            TestApp.WaitFor(() => workout.GpsService.IsRunning && Modals.Count == 1);
            var home = TestApp.Resolve<HomeViewModel>();
            Assert.Same(home, Assert.IsType<HomeView>(Modals[0]).BindingContext);
            Assert.Equal(WorkoutType.Cycling, home.WorkoutType);
            Assert.True(workout.Duration >= TimeSpan.FromMinutes(13));

            Tap(home.StopWorkoutCommand);
            TestApp.WaitFor(() => test.Printed.Contains("alert: Save: Do you want to save this workout?"));
            Tap(home.ResetWorkoutCommand);
            test.Start();
            // After the reset a fresh start restores nothing: no modals and no points.
            Assert.Equal((0, 0), (Modals.Count, TestApp.Resolve<WorkoutViewModel>().Points.Count));
        }

        [Fact]
        public void WorkoutsListIsNewestFirstWithItsEmptyStateAndRebuiltOnAUnitsSwitch()
        {
            using var test = new TestApp();
            Preferences.Set("Version", "1");
            test.Start();
            // Tab 1 holds the workouts list; its grid has exactly one ListView and one StackLayout
            // used as the empty state.
            var grid = (Grid)((ContentPage)TestApp.Resolve<TabbedPage>().Children[1]).Content;
            var listView = grid.Children.OfType<ListView>().Single();
            var empty = grid.Children.OfType<StackLayout>().Single();
            Assert.Equal((false, true), (listView.IsVisible, empty.IsVisible));

            var repository = TestApp.Resolve<IRepository<Workout>>();
            repository.Add(new Workout { StartTime = DateTime.Now.AddDays(-1), Distance = 1609 });
            repository.Add(new Workout { StartTime = DateTime.Now, Distance = 3218 });
            // Adding through the app's own repository flips the visibility without a restart.
            Assert.Equal((true, false), (listView.IsVisible, empty.IsVisible));

            TestApp.Resolve<SettingsViewModel>().UnitsInMetric = false;
            var items = ((IEnumerable<WorkoutItemViewModel>)listView.ItemsSource).ToList();
            // Newest first: 3218 m / 1609.344 = 1.9996 rounds to 2.0 mi, and 1609 m rounds to 1.0
            // mi.
            Assert.Equal(new[] { 2.0, 1.0 }, items.Select(i => Math.Round(i.Distance, 3)));
            Assert.All(items, i => Assert.Equal(" mi", i.MeasureDistanceDescription));
        }

        [Fact]
        public void DetailsShowFiguresChartsSplitsRouteAndSaveTheDescription()
        {
            using var test = new TestApp();
            Preferences.Set("Version", "1");
            var workout = Store(Route(DateTime.Now.AddHours(-1)));
            test.Start();
            var item = TestApp.Resolve<WorkoutListViewModel>().Workouts.Single();

            Tap(item.ShowDetailsCommand, item);

            TestApp.WaitFor(() => Modals.Count == 1);
            var page = (WorkoutDetailsView)((NavigationPage)Modals[0]).CurrentPage;
            Assert.Same(item, page.BindingContext);
            var texts = Texts(page);
            // 2501 m shows as 2.50 km.
            Assert.Contains("Distance: 2.50 km", texts);
            Assert.Contains("Duration: 00:13:00", texts);
            // 13 min / 2.501 km = 5.198 min/km, that is 5:11.9, shown truncated as 05:11.
            Assert.Contains("Avg. pace: 05:11 min/km", texts);
            // Best pace follows the last split rather than MaxSpeed: 2 min / 0.5004 km = 3.997
            // min/km, that is 3:59.8, shown as 03:59.
            Assert.Contains("Best pace: 03:59 min/km", texts);
            Assert.Contains("Climb: 30 m", texts);
            var charts = All(page).OfType<ChartView>().Select(c => c.Chart.Entries.Select(e => e.Value)).ToList();
            Assert.Equal(new float[] { 400, 410, 430, 425 }, charts[0]);
            Assert.Equal(new float[] { 9, 10.8f, 14.4f, 18 }, charts[1]);
            var splits = (IEnumerable<Tuple<TimeSpan, double>>)All(page).OfType<ListView>().Single().ItemsSource;
            // Full splits carry their km mark (1, 2) with their time, and the closing partial
            // split carries its own length with its time scaled to one km.
            Assert.Equal(new[] { ("06:00", 1.0), ("05:00", 2.0), ("03:59", 0.5004) }, splits.Select(p => (p.Item1.ToString("mm\\:ss"), Math.Round(p.Item2, 4))));
            var map = All(page).OfType<Map>().Single();
            Assert.Equal(4, ((Polyline)map.MapElements.Single()).Geopath.Count);
            // 47.01125 is the midpoint of the route's latitude range, 47.0 to 47.0225.
            Assert.Equal(47.01125, map.VisibleRegion.Center.Latitude, 5);

            var entry = All(page).OfType<Entry>().Single();
            entry.Text = "Lake loop";
            // SendCompleted triggers the save, and a fresh connection then reads the description
            // straight from the database.
            entry.SendCompleted();
            Assert.Equal("Lake loop", new TrackerDatabase().Connection.Get<Workout>(workout.Id).Description);
        }

        [Fact]
        public void ActionsPopupDeletesAndContextActionsExportAndResume()
        {
            using var test = new TestApp();
            Preferences.Set("Version", "1");
            var kept = Store(Route(DateTime.Now.AddDays(-1)));
            Store(Route(DateTime.Now.AddHours(-1)));
            test.Start();
            var list = TestApp.Resolve<WorkoutListViewModel>();
            // Newest first, so index 0 is the workout from an hour ago, not kept.
            Tap(list.Workouts[0].ShowDetailsCommand, list.Workouts[0]);
            TestApp.WaitFor(() => Modals.Count == 1);
            Tap(list.Workouts[0].ActionsCommand);
            // With no answer prepared, Delete leaves both workouts and the open details modal in
            // place.
            Tap(((ActionsPopUp)PopupNavigation.Instance.PopupStack.Single()).ActionCommand, "Delete");
            Assert.Equal(2, list.Workouts.Count);
            Assert.Single(Modals);

            Tap(list.Workouts[0].ActionsCommand);
            var popup = Assert.IsType<ActionsPopUp>(PopupNavigation.Instance.PopupStack.Single());
            TestApp.Answer("y");
            Tap(popup.ActionCommand, "Delete");
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            // Deleting the workout whose details are open also closes that modal.
            TestApp.WaitFor(() => Modals.Count == 0);
            Assert.Contains("alert: Delete workout", test.Printed);
            var item = list.Workouts.Single();
            Assert.Equal(kept.Id, ((Workout)item.Workout).Id);
            var connection = new TrackerDatabase().Connection;
            // Only kept's four points remain, so the deleted workout's points were removed with
            // it.
            Assert.Equal((kept.Id, 4), (connection.Table<Workout>().Single().Id, connection.Table<Point>().Count()));

            var gpx = ExportedGpx(() => Tap(item.ExportCommand, item));
            Assert.Equal(4, Regex.Matches(gpx, "<trkpt").Count);
            Assert.Contains($"<time>{kept.Points[0].DateTime.ToUniversalTime():yyyy-MM-ddTHH:mm:ss}Z</time>", gpx);
            // Continue loads the stored workout into the recorder and opens the home view with its
            // four points.
            Tap(item.ContinueCommand, item);
            TestApp.WaitFor(() => Modals.Count == 1);
            Assert.IsType<HomeView>(Modals[0]);
            Assert.Equal(4, TestApp.Resolve<WorkoutViewModel>().Points.Count);
            Assert.Contains("Load completed!", test.Printed);

            // Stop and save of the resumed, older workout opens its own details, not the newer one's.
            TestApp.Resolve<IRepository<Workout>>().Add(Route(DateTime.Now));
            var home = TestApp.Resolve<HomeViewModel>();
            Tap(home.StartWorkoutCommand);
            // Waits until the GPS service runs, because stopping is only tested on a running
            // workout.
            TestApp.WaitFor(() => TestApp.Resolve<WorkoutViewModel>().GpsService.IsRunning);
            TestApp.Answer("y");
            Tap(home.StartWorkoutCommand);
            TestApp.WaitFor(() => Modals.Count == 2);
            var details = (WorkoutItemViewModel)((NavigationPage)Modals[1]).CurrentPage.BindingContext;
            // The details show the newest saved row, while its StartTime still matches kept.
            Assert.Equal(TestApp.Resolve<IRepository<Workout>>().GetAll().Max(w => w.Id), ((Workout)details.Workout).Id);
            Assert.Equal(kept.StartTime, details.StartTime);
        }

        [Fact]
        public void StatsPeriodPopupFiltersTotalsPerTypeAndCharts()
        {
            using var test = new TestApp();
            Preferences.Set("Version", "1");
            Store(Route(DateTime.Now, WorkoutType.Walking));
            Store(Route(DateTime.Now.AddDays(-3)));
            Store(Route(DateTime.Now.AddDays(-20), WorkoutType.Cycling));
            test.Start();
            var stats = TestApp.Resolve<StatsViewModel>();
            var page = (ContentPage)TestApp.Resolve<TabbedPage>().Children[2];

            Tap(stats.SelectPeriodCommand);
            var popup = Assert.IsType<StatsPopUp>(PopupNavigation.Instance.PopupStack.Single());
            // The assertions expect choice "3" to select the 7-day period: it counts today's walk
            // and the run from three days ago, but not the ride from 20 days ago.
            Tap(popup.SelectCommand, "3");

            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Assert.Contains("7 days", Texts(page));
            Assert.Equal((2, 1, 1, 0), (stats.TotalWorkouts, stats.TotalWalk, stats.TotalRun, stats.TotalCycle));
            var charts = All(page).OfType<ChartView>().Select(c => c.Chart).ToList();
            // The page shows the view model's four chart instances, in this order.
            Assert.Equal(new[] { stats.WorkoutsChart, stats.DistanceChart, stats.DurationChart, stats.DistancePeriodChart }, charts);
            Assert.Equal(new float[] { 1, 0, 1, 0, 0 }, stats.WorkoutsChart.Entries.Select(e => e.Value));
        }

        [Fact]
        public void WatchOpensItsOwnDetailsAfterSave()
        {
            using var test = new TestApp();
            Preferences.Set("Version", "1");
            test.UseTrack(30, Fixes(3));
            test.Start();
            var home = TestApp.Resolve<HomeViewModel>();
            // Watch mode is set before the start so the save opens the watch details page.
            home.IsWatch = true;
            Tap(home.StartWorkoutCommand);
            TestApp.WaitFor(() => home.WorkoutViewModel.Points.Count == 3);

            TestApp.Answer("y");
            Tap(home.StartWorkoutCommand);

            // Only one modal is expected here: the watch details page.
            TestApp.WaitFor(() => Modals.Count == 1);
            var page = (WorkoutDetailsViewWatch)((NavigationPage)Modals[0]).CurrentPage;
            Assert.Same(TestApp.Resolve<WorkoutListViewModel>().Workouts[0], page.BindingContext);
        }

        [Fact]
        public void PeriodFilterCountsWholeDays()
        {
            using var test = new TestApp();
            Preferences.Set("Version", "1");
            var today = DateTime.Today;
            // Each pair sits exactly on a day boundary and one minute before it, so the filter is
            // tested at midnight.
            Store(new Workout { Type = WorkoutType.Walking, StartTime = today.AddDays(-6) });
            Store(new Workout { Type = WorkoutType.Hiking, StartTime = today.AddDays(-6).AddMinutes(-1) });
            Store(new Workout { Type = WorkoutType.Running, StartTime = today.AddMonths(-1).AddDays(1) });
            Store(new Workout { Type = WorkoutType.Cycling, StartTime = today.AddMonths(-1).AddDays(1).AddMinutes(-1) });
            test.Start();
            var stats = TestApp.Resolve<StatsViewModel>();

            stats.SelectedIndex = 3;
            // Index 3 keeps the walk at midnight six days back and drops the hike one minute
            // earlier.
            Assert.Equal((1, 0, 0, 0), (stats.TotalWalk, stats.TotalHike, stats.TotalRun, stats.TotalCycle));
            stats.SelectedIndex = 2;
            // Index 2 keeps both six-day workouts and the run at midnight one month minus one day
            // back, and drops the ride one minute earlier.
            Assert.Equal((1, 1, 1, 0), (stats.TotalWalk, stats.TotalHike, stats.TotalRun, stats.TotalCycle));
        }

        [Fact]
        public void DetailsAfterAUnitsSwitchShowMiles()
        {
            using var test = new TestApp();
            Preferences.Set("Version", "1");
            Store(Route(DateTime.Now));
            test.Start();
            TestApp.Resolve<SettingsViewModel>().UnitsInMetric = false;
            var item = TestApp.Resolve<WorkoutListViewModel>().Workouts.Single();

            Tap(item.ShowDetailsCommand, item);

            TestApp.WaitFor(() => Modals.Count == 1);
            var texts = Texts(((NavigationPage)Modals[0]).CurrentPage);
            // 2501 m / 1609.344 = 1.554 mi, shown as 1.55.
            Assert.Contains("Distance: 1.55 mi", texts);
            // 3.997 min/km × 1.609344 = 6.43 min/mi, that is 6:25.9, shown as 06:25.
            Assert.Contains("Best pace: 06:25 min/mi", texts);
            // 430 m × 3.28084 = 1410.8, rounded to 1411 ft.
            Assert.Contains("Max. elevation: 1411 ft", texts);
        }

        [Fact]
        public void ActionChosenInOnePopupReachesOnlyItsWorkoutOnce()
        {
            using var test = new TestApp();
            Preferences.Set("Version", "1");
            var kept = Store(Route(DateTime.Now.AddDays(-1)));
            Store(Route(DateTime.Now));
            test.Start();
            var list = TestApp.Resolve<WorkoutListViewModel>();

            Tap(list.Workouts[1].ActionsCommand);
            // The first popup, for the older workout, is closed without choosing, and then two
            // popups are opened for the newer one.
            PopupNavigation.Instance.PopAsync();
            Tap(list.Workouts[0].ActionsCommand);
            Tap(list.Workouts[0].ActionsCommand);
            TestApp.Answer("y", "y");
            // Two replies are prepared, but the action chosen in the last popup must prompt only
            // once and delete only the newer workout.
            Tap(((ActionsPopUp)PopupNavigation.Instance.PopupStack.Last()).ActionCommand, "Delete");

            Assert.Single(Regex.Matches(test.Printed, "alert: Delete workout"));
            Assert.Equal(kept.Id, ((Workout)list.Workouts.Single().Workout).Id);
        }
    }
}
