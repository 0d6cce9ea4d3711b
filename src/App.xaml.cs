/*
 * Sets up the Xamarin.Forms app. It starts App Center analytics and crash reporting, configures
 * the dependency container, and builds a four-tab page with the tab bar at the bottom. That page
 * is registered in the container and wrapped as the main page. Its Appearing handler does two
 * deferred jobs: it switches to the stats tab when a push-notification message has set a pending
 * flag, and while the stored settings version is "0" it recalculates every saved workout's
 * calories from a MET table. OnStart restores a workout kept in settings if the workout view model
 * is still empty.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.Iconize;
using System;
using TrackerApp.Core;
using TrackerApp.Data;
using TrackerApp.Interfaces;
using TrackerApp.Models;
using TrackerApp.ViewModels;
using TrackerApp.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace TrackerApp
{
    public partial class App : Xamarin.Forms.Application
    {
        public static double ScreenHeight { get; set; }
        public static double ScreenWidth { get; set; }
        public static float Density { get; set; }

        public static bool IsContextActionTriggered { get; set; }
        /// <summary>
        /// Set to true once the calorie recalculation finishes; this class never reads or clears
        /// it.
        /// </summary>
        public static bool IsTracksUpdatePending { get; set; }
        /// <summary>
        /// Set by the "Stats" message callback and reset by TabbedPage_Appearing, so the tab switch
        /// happens the next time the tabs appear.
        /// </summary>
        public static bool IsPushNotificationStats7ActionPending { get; set; }

		public App()
		{
			InitializeComponent();

            AppCenter.Start("android={android-app-secret};" +
                  "ios={ios-app-secret};",
                  typeof(Analytics), typeof(Crashes));

            // The container must be configured before the RegisterInstance and Resolve calls
            // below.
            Core.Container.ConfigureContainer();
            Iconize.With(new FontAwesome());

            var tabs = new Xamarin.Forms.TabbedPage();
            NavigationPage.SetHasNavigationBar(tabs, false);

            tabs.On<Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);
            tabs.BarBackgroundColor = Xamarin.Forms.Color.White;
            tabs.SelectedTabColor = Xamarin.Forms.Color.FromHex("#0484EC");
            tabs.UnselectedTabColor = Xamarin.Forms.Color.FromHex("#8F8F9E");
            tabs.Children.Add(new StartView() { IconImageSource = "icon_home.png" });
            tabs.Children.Add(new WorkoutsView() { IconImageSource = "icon_workouts.png" });
            tabs.Children.Add(new StatsView() { IconImageSource = "icon_stats.png" });
            tabs.Children.Add(new SettingsView() { IconImageSource = "icon_settings.png" });

            // Registering this instance lets TabbedPage_Appearing resolve the same page and change
            // its current tab.
            Container.RegisterInstance(tabs);
            MainPage = new IconNavigationPage(tabs);

            PushNotifications.Initialize();
            // The callback only raises the flag on the main thread; it does not navigate.
            MessagingCenter.Subscribe<string>("c6df5793-9d27-496d-ba36-3b1a2a9a0f62", "Stats", (sender) =>
            {
                try
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsPushNotificationStats7ActionPending = true;                    
                    });
                }
                catch { }
            });

            // Removing the handler before adding it keeps at most one subscription of this handler
            // on the page.
            tabs.Appearing -= TabbedPage_Appearing;
            tabs.Appearing += TabbedPage_Appearing;

            var settings = Container.Resolve<ISettings>();
            // The run count cycles from 1 to 100: a stored 100 becomes 101 and is reset to 1.
            settings.RunCount++;
            if(settings.RunCount > 100)
                settings.RunCount = 1;
        }

        /// <summary>
        /// Runs on every appearance of the tabs. The empty catch swallows any exception in the
        /// version block, so Version stays "0" and the recalculation is retried on the next
        /// appearance. Workouts saved before the failure keep their new values.
        /// </summary>
        private async void TabbedPage_Appearing(object sender, EventArgs e)
        {
            if (IsPushNotificationStats7ActionPending)
            {
                // Children[2] is the StatsView, the third tab added in the constructor.
                Container.Resolve<Xamarin.Forms.TabbedPage>().CurrentPage = Container.Resolve<Xamarin.Forms.TabbedPage>().Children[2];

                Container.Resolve<StatsViewModel>().SelectedIndex = 3;
                IsPushNotificationStats7ActionPending = false;
            }

            try
            {
                var settings = Container.Resolve<ISettings>();
                // The code sets Version to "1" only after every workout is saved, so this block
                // completes at most once.
                if (settings.Version == "0")
                {
                    var workoutRepository = Container.Resolve<IRepository<Workout>>();

                    // When no weight is stored, the code first asks SettingsViewModel to update
                    // the user info. If weight is still 0 after that, 75 is used.
                    if(settings.Weight == 0)
                        await Container.Resolve<SettingsViewModel>().UpdateUserInfo();

                    var weight = settings.Weight == 0 ? 75 : settings.Weight;
                    foreach (var workout in workoutRepository.GetAll())
                    {
                        var met = GetMetIndex(workout);
                        // Calories are minutes × MET × 3.5 × weight / 200. For example, 30 minutes
                        // of cycling at an average speed of 12 gives a MET of 5.8. With a weight
                        // of 75 that is 30 × 7.6125 = 228.375, stored as 228 because the cast
                        // truncates.
                        var calories = workout.Duration.TotalMinutes * (met * 3.5 * weight / 200);

                        workout.Calories = (int)calories;
                        workoutRepository.SaveChanges(workout);
                    }
                    settings.Version = "1";
                    IsTracksUpdatePending = true;
                    // RefreshSettings is called only after both Version and the pending flag have
                    // been updated.
                    settings.RefreshSettings();
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Maps workout type and average speed to a MET value. Types without a table fall through
        /// to 5.
        /// </summary>
        private Double GetMetIndex(Workout track)
        {
            // Each cycling band excludes its upper bound, so 9.99 gives 3.5 and 10 gives 5.8.
            // Exactly 32 still gives 12, and anything above 32 gives 15.8.
            if (track.Type == WorkoutType.Cycling)
            {
                if (track.AverageSpeed < 10)
                    return 3.5;
                else if (track.AverageSpeed < 15.9)
                    return 5.8;
                else if (track.AverageSpeed < 19)
                    return 6.8;
                else if (track.AverageSpeed < 22.2)
                    return 8;
                else if (track.AverageSpeed < 25.4)
                    return 10;
                else if (track.AverageSpeed <= 32)
                    return 12;
                else if (track.AverageSpeed > 32)
                    return 15.8;
            }

            if (track.Type == WorkoutType.Walking)
            {
                // Walking bands include their upper bound, so 3.4 gives 2.0 and 3.41 gives 2.8.
                if (track.AverageSpeed <= 3.4)
                    return 2.0;
                else if (track.AverageSpeed <= 4.0)
                    return 2.8;
                else if (track.AverageSpeed <= 4.6)
                    return 3.0;
                else if (track.AverageSpeed <= 5.3)
                    return 3.5;
                else if (track.AverageSpeed <= 5.8)
                    return 4.3;
                else if (track.AverageSpeed <= 6.6)
                    return 5.0;
                else if (track.AverageSpeed <= 7.4)
                    return 7.0;
                else if (track.AverageSpeed <= 8.2)
                    return 8.3;
                else if (track.AverageSpeed > 8.2)
                    return 9.5;
            }

            if (track.Type == WorkoutType.Hiking)
            {
                // Hiking uses the same inclusive limits and has four bands, with anything above
                // 5.4 giving 9.
                if (track.AverageSpeed <= 3.4)
                    return 5.3;
                else if (track.AverageSpeed <= 4.6)
                    return 7.3;
                else if (track.AverageSpeed <= 5.4)
                    return 8;
                else if (track.AverageSpeed > 5.4)
                    return 9;
            }

            // The final else returns 23.0 for any speed above 20.8, so every running workout
            // returns from this block.
            if (track.Type == WorkoutType.Running)
            {
                //Jogging
                if (track.AverageSpeed <= 5.5)
                    return 4.6;
                //Running
                else if (track.AverageSpeed <= 6.6)
                    return 6.0;
                else if (track.AverageSpeed <= 8.0)
                    return 8.3;
                else if (track.AverageSpeed <= 8.4)
                    return 9.0;
                else if (track.AverageSpeed <= 9.6)
                    return 9.8;
                else if (track.AverageSpeed <= 10.7)
                    return 10.5;
                else if (track.AverageSpeed <= 11.2)
                    return 11.0;
                else if (track.AverageSpeed <= 12.0)
                    return 11.8;
                else if (track.AverageSpeed <= 12.8)
                    return 11.8;
                else if (track.AverageSpeed <= 13.8)
                    return 12.3;
                else if (track.AverageSpeed <= 14.4)
                    return 12.8;
                else if (track.AverageSpeed <= 16.0)
                    return 14.5;
                else if (track.AverageSpeed <= 17.6)
                    return 16.0;
                else if (track.AverageSpeed <= 19.2)
                    return 19.0;
                else if (track.AverageSpeed <= 20.8)
                    return 19.8;
                else
                    return 23.0;
                
            }

            // Reached by types without a table, and by cycling, walking or hiking when no
            // comparison holds, for example with a NaN speed.
            return 5;
        }

        /// <summary>
        /// A workout is restored only if the stored workout has points and the home view model's
        /// workout has none. That way a workout already in memory is not loaded again. The order
        /// is: load the points, start the restored workout, then run StartCommand with the workout
        /// type as an int. Any exception is swallowed.
        /// </summary>
        protected override void OnStart()
        {
            try
            {
                var track = Container.Resolve<ISettings>().Workout;
                if (track.Points.Count > 0 && Container.Resolve<HomeViewModel>().WorkoutViewModel.Points.Count == 0)
                {
                    Container.Resolve<WorkoutViewModel>().LoadWorkout(track);

                    Container.Resolve<HomeViewModel>().StartRestoredWorkout();
                    Container.Resolve<StartViewModel>().StartCommand.Execute((int)track.Type);
                }
            }
            catch { }
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
