/*
 * Starts the app over prepared preferences and a prepared database and checks what startup does:
 * it shows four tabs, raises the run counter by one and wraps it from 100 to 1, and shows the rate
 * popup. It also recalculates the calories of stored workouts from weight, type and average speed,
 * after which the Version setting reads "1".
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
using TrackerApp.Core;
using TrackerApp.Data;
using TrackerApp.Interfaces;
using TrackerApp.Models;
using TrackerApp.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace TrackerApp.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTabsCountsRunsAndRecalculatesCaloriesOnce()
        {
            using var test = new TestApp();
            Preferences.Set("RunCount", 3);
            Preferences.Set("Weight", 80f);
            var database = new TrackerDatabase();
            // The workout is stored before Start so startup finds it; its calories are not set.
            database.Connection.Insert(new Workout { Type = WorkoutType.Walking, AverageSpeed = 5, Duration = TimeSpan.FromMinutes(30), StartTime = DateTime.Now });

            test.Start();

            var tabs = TestApp.Resolve<TabbedPage>();
            Assert.Equal(new[] { "Home", "Workouts", "Stats", "Settings" }, tabs.Children.Select(p => p.Title));
            var settings = TestApp.Resolve<ISettings>();
            Assert.Equal(4, settings.RunCount);
            // The rate popup is the topmost popup.
            Assert.IsType<RatePopUp>(PopupNavigation.Instance.PopupStack.Last());
            // 30 min x (3.5 MET x 3.5 x 80 kg / 200) = 147
            Assert.Equal(147, TestApp.Resolve<IRepository<Workout>>().GetAll().Single().Calories);
            Assert.Equal("1", settings.Version);
        }

        /// <summary>
        /// Cycling at 9 km/h gives 42 x 3.5 = 147, at 31 gives 42 x 12 = 504, and at 33 gives 42 x
        /// 15.8 = 663.6, cut to 663; Hiking at 5 gives 42 x 8 = 336.
        /// </summary>
        [Theory]
        [InlineData(WorkoutType.Cycling, 9, 147)]
        [InlineData(WorkoutType.Cycling, 31, 504)]
        [InlineData(WorkoutType.Cycling, 33, 663)]
        [InlineData(WorkoutType.Walking, 8.3, 399)]
        [InlineData(WorkoutType.Hiking, 5, 336)]
        [InlineData(WorkoutType.Running, 21, 966)]
        [InlineData(WorkoutType.Other, 10, 210)]
        public void RecalculationTakesTheMetOfTypeAndSpeed(WorkoutType type, double averageSpeed, int calories)
        {
            using var test = new TestApp();
            Preferences.Set("Weight", 80f);
            new TrackerDatabase().Connection.Insert(new Workout { Type = type, AverageSpeed = averageSpeed, Duration = TimeSpan.FromMinutes(30) });

            test.Start();

            // 30 min x MET x 3.5 x 80 kg / 200 = 42 x MET, cut to whole calories
            Assert.Equal(calories, TestApp.Resolve<IRepository<Workout>>().GetAll().Single().Calories);
        }

        [Fact]
        public void RunCounterWrapsAfterHundred()
        {
            using var test = new TestApp();
            Preferences.Set("RunCount", 100);

            test.Start();

            // A stored count of 100 becomes 1, not 101.
            Assert.Equal(1, TestApp.Resolve<ISettings>().RunCount);
        }
    }
}
