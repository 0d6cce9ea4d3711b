/*
 * Runs the app against a scripted GPS track and checks what a workout records. Most tests write
 * fixes with UseTrack, start the app, subscribe the fix counter and start a workout, either from
 * the home view model or on the workout view model itself. They then wait until the counter
 * reaches the number of fixes the GPS passes on, and assert the figures, the printed speech,
 * alerts and sounds, or the kept points. Answers to dialogs are queued before the command that
 * asks. The Kalman filter test uses the filter alone, with no app.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using TrackerApp.Core;
using TrackerApp.Interfaces;
using TrackerApp.Models;
using TrackerApp.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace TrackerApp.Tests
{
    public class RecordingTests
    {
        /// <summary>
        /// Builds one track line from latitude, altitude, speed and accuracy, with the second field
        /// fixed at 14, in the invariant culture so decimals stay dots on any machine; Fix(50.5,
        /// 100) gives "50.5,14,100,10,2".
        /// </summary>
        internal static string Fix(double latitude, double altitude, double speed = 10, double accuracy = 2)
        {
            return FormattableString.Invariant($"{latitude},14,{altitude},{speed},{accuracy}");
        }

        // Subscribed after the app's handlers, so a fix counts once they have taken it.
        internal static Func<int> CountFixes()
        {
            // The count lives in the closure, so each call starts from zero, and the returned
            // function reads its live value, which lets WaitFor poll it.
            var count = 0;
            TestApp.Resolve<IGpsService>().GpsChanged += (sender, e) => count++;
            return () => count;
        }

        [Fact]
        public void RecordingShowsTheFiguresSpeaksAndKeepsASnapshot()
        {
            using var test = new TestApp();
            // Version is set to the value startup writes after recalculating calories, as
            // StartTests checks.
            Preferences.Set("Version", "1");
            // With sound notification on, the test expects one sound play per fix, 142 in all.
            Preferences.Set("SoundNotification", true);
            // 20 m apart (0.00018°) every 40 ms; altitude 110 down to 100 and up again every 20 fixes
            test.UseTrack(40, Enumerable.Range(0, 142).Select(i => Fix(50 + i * 0.00018, 100 + Math.Abs(i % 20 - 10), i == 70 ? 12 : 10)).ToArray());
            test.Start();
            var recorded = CountFixes();
            var home = HomeTests.OpenHome("0");

            home.StartWorkoutCommand.Execute(null);
            // 142 fixes at 40 ms take about 5.7 s, so the wait gets 30 s instead of the default 10
            // s.
            TestApp.WaitFor(() => recorded() == 142, 30000);

            // 141 gaps of 20 m make 2820 m; 10 m/s shows as 36.00 km/h, the single 12 m/s fix
            // gives the 43.20 km/h maximum, and the last fix, i = 141, has altitude 100 + |1 - 10|
            // = 109.
            Assert.Equal("2.82 km", home.Distance);
            Assert.Equal("36.00 km/h", home.Speed);
            Assert.Equal("43.20 km/h", home.MaximumSpeed);
            Assert.Equal("109 m", home.Elevation);
            Assert.Equal("56 m", home.Climbed);
            Assert.Equal("56 m", home.Descended);
            Assert.NotEqual("0 cal", home.Calories);
            Assert.NotEqual("00:00 min/km", home.Pace);
            Assert.NotEqual("00:00 min/km", home.AveragePace);
            Assert.Contains("speak: Workout started", test.Printed);
            Assert.Contains("speak: 1 kilometer passed", test.Printed);
            Assert.Contains("speak: 2 kilometers passed", test.Printed);
            Assert.Contains("notification: Distance: 2.82 km, Elevation: 109 m, Accuracy: 2 m", test.Printed);
            // The sound's byte count comes from the embedded resource, so the printed play lines
            // can be matched exactly.
            var sound = typeof(App).Assembly.GetManifestResourceStream("TrackerApp.sound.wav").Length;
            Assert.Equal(142, Regex.Matches(test.Printed, $"play: {sound} bytes").Count);
            // The settings keep a snapshot of the running workout, read here after the last fix.
            var snapshot = TestApp.Resolve<ISettings>().Workout;
            Assert.Equal(140, snapshot.Points.Count);
            Assert.Equal(WorkoutType.Running, snapshot.Type);
            Assert.True(snapshot.Calories > 0);
        }

        [Fact]
        public void PauseAndResumeAskFirstAndThePauseIsNotCounted()
        {
            using var test = new TestApp();
            Preferences.Set("Version", "1");
            test.UseTrack(40, Enumerable.Range(0, 15).Select(i => Fix(50, 100)).ToArray());
            test.Start();
            var recorded = CountFixes();
            var home = HomeTests.OpenHome("2");
            var workout = home.WorkoutViewModel;
            // Stopped before any start listened, as after a start with location off.
            workout.Stop();
            home.StartWorkoutCommand.Execute(null);
            // At least three fixes must arrive so the workout is recording before it is paused.
            TestApp.WaitFor(() => recorded() >= 3);

            // The first pause dialog gets "n" and the workout keeps running; the second gets "y"
            // and pauses it. With no answer left, a dialog cancels.
            TestApp.Answer("n", "y");
            home.PauseWorkoutCommand.Execute(null);
            Assert.True(home.IsRunning);
            home.PauseWorkoutCommand.Execute(null);
            Assert.False(home.IsRunning);
            Assert.Equal("Resume", home.PauseDescription);
            // After a short settle, the count and duration are read and then compared after 2 s,
            // long enough for about 50 fixes at 40 ms: neither may change while paused.
            Thread.Sleep(100);
            var fixes = recorded();
            var duration = workout.Duration;
            Thread.Sleep(2000);
            Assert.Equal(fixes, recorded());
            Assert.Equal(duration, workout.Duration);

            TestApp.Answer("y");
            home.PauseWorkoutCommand.Execute(null);
            Assert.Equal("Pause", home.PauseDescription);
            // All 15 fixes are counted only after resuming, since none came in during the pause.
            TestApp.WaitFor(() => recorded() == 15);
            // Over 2 s passed while paused, yet the duration grew by under 1.5 s.
            Assert.True(workout.Duration - duration < TimeSpan.FromSeconds(1.5));
            // Each of the two pause presses asks once.
            Assert.Equal(2, Regex.Matches(test.Printed, "alert: Pause: Do you want to pause your workout\\? \\[OK/Cancel\\]").Count);
            Assert.Contains("alert: Resume: Do you want to resume your workout? [OK/Cancel]", test.Printed);
            Assert.Contains("speak: Workout paused", test.Printed);
            Assert.Contains("speak: Workout resumed", test.Printed);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AutoPauseStopsTheClockTwoMinutesAfterTheLastFix(bool autoPause)
        {
            using var test = new TestApp();
            Preferences.Set("Version", "1");
            Preferences.Set("AutoPause", autoPause);
            test.UseTrack(40, Fix(50, 100), Fix(50, 100));
            test.Start();
            var recorded = CountFixes();
            var home = HomeTests.OpenHome("2");
            var workout = home.WorkoutViewModel;
            home.StartWorkoutCommand.Execute(null);
            TestApp.WaitFor(() => recorded() == 2);

            // The clock can't be moved on, so the last fix is dated 121 s back instead.
            typeof(WorkoutViewModel).GetField("lastPointDateTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(workout, DateTime.Now.AddSeconds(-121));
            // Waits 1.5 s for the workout to react to the backdated fix, then reads the duration
            // and waits 1.3 s more: with auto pause it stays the same, without it keeps growing.
            Thread.Sleep(1500);
            var duration = workout.Duration;
            Thread.Sleep(1300);

            Assert.Equal(autoPause, duration == workout.Duration);
            Assert.Equal(autoPause, test.Printed.Contains("speak: Workout auto paused"));
        }

        [Fact]
        public void AChangedAccuracyThresholdReachesTheGps()
        {
            using var test = new TestApp();
            Preferences.Set("Version", "1");
            test.UseTrack(40, Fix(50, 1, accuracy: 40), Fix(50, 2));
            test.Start();
            var recorded = CountFixes();
            var home = HomeTests.OpenHome("2");

            ((SettingsViewModel)TestApp.Resolve<TabbedPage>().Children[3].BindingContext).AccuracyThreshold = 50;
            // The limit of 50 is set through the view model of the fourth tab before starting.
            home.StartWorkoutCommand.Execute(null);
            TestApp.WaitFor(() => recorded() == 2);

            // With the default limit the fix with accuracy 40 would be dropped, as 31 is in the
            // drop test; at 50 both fixes, altitudes 1 and 2, are kept.
            Assert.Equal(new[] { 1d, 2 }, home.WorkoutViewModel.Points.Select(p => p.Altitude));
            Assert.Equal(50, TestApp.Resolve<ISettings>().AccuracyThreshold);
        }

        [Fact]
        public void AMovementThresholdAboveTheSpacingOfTheFixesRecordsFewer()
        {
            using var test = new TestApp();
            Preferences.Set("Version", "1");
            // 11 m apart (0.0001°): with 25 m only every third fix is given out
            test.UseTrack(40, Enumerable.Range(1, 7).Select(i => Fix(50 + i * 0.0001, i)).ToArray());
            test.Start();
            var recorded = CountFixes();
            var home = HomeTests.OpenHome("2");

            ((SettingsViewModel)TestApp.Resolve<TabbedPage>().Children[3].BindingContext).MovementThreshold = 25;
            home.StartWorkoutCommand.Execute(null);
            TestApp.WaitFor(() => recorded() == 3);

            // Measured from the last fix passed on, fix 2 lies 11 m and fix 3 22 m away, both
            // under 25 m; fix 4 at 33 m is taken, and from it the same happens up to fix 7.
            Assert.Equal(new[] { 1d, 4, 7 }, home.WorkoutViewModel.Points.Select(p => p.Altitude));
        }

        [Fact]
        public void KalmanFilterTakesTheFirstFixAndIsPulledLessByALessAccurateOne()
        {
            var accurate = new KalmanFilter(3);
            var rough = new KalmanFilter(3);
            // The first fix sets the state outright, so both filters start exactly at 50, 14.
            accurate.Process(50, 14, 5, 0, 3);
            rough.Process(50, 14, 5, 0, 3);
            Assert.Equal((50d, 14d), (accurate.GetLat(), accurate.GetLng()));

            accurate.Process(50.001, 14.002, 5, 1000, 3);
            rough.Process(50.001, 14.002, 20, 1000, 3);

            // variance 5² + 1 s x 3² = 34, gains 34 / (34 + 5²) and 34 / (34 + 20²)
            Assert.Equal(50 + 0.001 * 34 / 59, accurate.GetLat(), 9);
            Assert.Equal(14 + 0.002 * 34 / 59, accurate.GetLng(), 9);
            // The fix with accuracy 20 moves latitude by only 34/434 of the step, about 0.078,
            // against 34/59, about 0.576, for accuracy 5.
            Assert.Equal(50 + 0.001 * 34 / 434, rough.GetLat(), 9);
        }

        [Fact]
        public void GpsTakesAFarJumpOnlyAfterFourRejects()
        {
            using var test = new TestApp();
            Preferences.Set("Version", "1");
            // 1.1 km north five times, then 11 m on
            test.UseTrack(40, new[] { Fix(50, 1, 1) }.Concat(Enumerable.Range(2, 5).Select(i => Fix(50.01, i, 1))).Append(Fix(50.0101, 7, 1)).ToArray());
            test.Start();
            var recorded = CountFixes();
            // The workout view model is used directly; no home page is opened.
            var workout = TestApp.Resolve<WorkoutViewModel>();

            workout.Start();
            TestApp.WaitFor(() => recorded() == 3);

            // The jumps with altitudes 2 to 5 are the four rejected; the fifth, altitude 6, is
            // taken, and the 11 m step to altitude 7 is then accepted.
            Assert.Equal(new[] { 1d, 6, 7 }, workout.Points.Select(p => p.Altitude));
        }

        [Fact]
        public void GpsDropsInaccurateFixesAndRecordsOnlyMovingOnes()
        {
            using var test = new TestApp();
            Preferences.Set("Version", "1");
            test.UseTrack(40, Fix(50, 1, 1, 31), Fix(50, 2, 1, 30), Fix(50, 3, 0.15), Fix(50, 4, 0.16), Fix(50, 5, 1, 0), Fix(50, 6, 67), Fix(50, 7, 1));
            test.Start();
            var recorded = CountFixes();
            var workout = TestApp.Resolve<WorkoutViewModel>();

            workout.Start();
            TestApp.WaitFor(() => recorded() == 3);

            // Dropped are accuracy 31, speed 0.15, accuracy 0 and speed 67; kept are accuracy 30,
            // speed 0.16 and the plain fix, so altitudes 2, 4 and 7.
            Assert.Equal(new[] { 2d, 4, 7 }, workout.Points.Select(p => p.Altitude));
        }

        /// <summary>
        /// "100,150,150,150,104" climbs 104 - 100 = 4; the ten-point case climbs 130 - 100 = 30 at
        /// point 5 and descends 140 - 95 = 45 at point 10; when either altitude of a pair is zero
        /// or below, nothing is counted.
        /// </summary>
        [Theory]
        [InlineData("100,150,150,150,104", 4, 0)]
        [InlineData("100,120,120,120,130,140,90,90,90,95", 30, 45)]
        [InlineData("0,100,100,100,120", 0, 0)]
        [InlineData("-20,100,100,100,120", 0, 0)]
        [InlineData("120,100,100,100,0", 0, 0)]
        public void ClimbIsTakenEveryFifthPointAgainstTheOneFourBack(string altitudes, double climbed, double descended)
        {
            using var test = new TestApp();
            Preferences.Set("Version", "1");
            var fixes = altitudes.Split(',').Select(a => Fix(50, double.Parse(a), 1)).ToArray();
            test.UseTrack(40, fixes);
            test.Start();
            var recorded = CountFixes();
            var workout = TestApp.Resolve<WorkoutViewModel>();

            workout.Start();
            TestApp.WaitFor(() => recorded() == fixes.Length);

            Assert.Equal((climbed, descended), (workout.Climbed, workout.Descended));
        }

        [Theory]
        [InlineData(WorkoutType.Cycling, 31, 441)]
        [InlineData(WorkoutType.Cycling, 33, 580)]
        [InlineData(WorkoutType.Walking, 8.5, 349)]
        [InlineData(WorkoutType.Running, 21, 845)]
        [InlineData(WorkoutType.Other, 10, 183)]
        public void SnapshotCaloriesFollowTheMetTable(WorkoutType type, double averageSpeed, int calories)
        {
            using var test = new TestApp();
            Preferences.Set("Version", "1");
            Preferences.Set("Weight", 70f);
            test.UseTrack(40, Fix(50, 100, 1));
            test.Start();
            var workout = TestApp.Resolve<WorkoutViewModel>();
            var loaded = new Workout { Type = type, AverageSpeed = averageSpeed, Duration = TimeSpan.FromMinutes(30), StartTime = DateTime.Now };
            loaded.Points.AddRange(Enumerable.Range(0, 4).Select(i => new Models.Point { Latitude = 50, Longitude = 14, Altitude = 100 }));

            // The four loaded points plus the one new fix make five, so the wait ends once the
            // snapshot holds the new fix.
            workout.LoadWorkout(loaded);
            workout.Start();
            TestApp.WaitFor(() => TestApp.Resolve<ISettings>().Workout?.Points.Count == 5);

            // 30 min x MET x 3.5 x 70 kg / 200 = MET x 36.75: MET 5, 15.8, 9.5, 23, 5
            Assert.Equal(calories, TestApp.Resolve<ISettings>().Workout.Calories);
        }
    }
}
