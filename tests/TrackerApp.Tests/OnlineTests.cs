/*
 * End-to-end tests against a real TrackerService web app hosted in the test process.
 * Online.StartService starts that app on a free port and points the app under test at it through
 * the TRACKER_SERVICE_URL and SPORTYPAL_URL environment variables. In each test that uses the
 * service, it is started before Online.StartApp. Tests run account, upload, share, download, push
 * and settings commands through view models. TestApp.WaitFor waits for the background work to
 * finish, and the tests then check the local repository, the service's own data and the printed
 * output. With the default billing, purchases print "Unable to process payment." Online.Paid swaps
 * in billing that reports a purchase as bought, but only for one action.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using Microsoft.AspNetCore.Builder;
using Plugin.InAppBilling;
using TrackerApp.Core;
using TrackerApp.Data;
using TrackerApp.Interfaces;
using TrackerApp.Models;
using TrackerApp.ViewModels;
using TrackerApp.Views;
using TrackerService;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace TrackerApp.Tests
{
    public class OnlineTests
    {
        [Fact]
        public async Task RegisterLoginAndLogoutShowTheAccountOnSettings()
        {
            // Disposing the web app at the end of the test stops the service.
            await using var service = await Online.StartService();
            using var test = Online.StartApp();
            var settings = TestApp.Resolve<SettingsViewModel>();

            settings.LoginCommand.Execute(null);
            var login = Online.LoginPage();
            login.RegisterCommand.Execute(null);
            // The first RegisterCommand only switches the login page into register mode. The
            // second one, after the fields are filled, sends the registration.
            Assert.True(login.IsRegister);
            (login.UserName, login.Password, login.ConfirmPassword, login.FirstName, login.LastName) = ("ann@example.com", "secret", "secret", "Ann", "Walker");
            login.RegisterCommand.Execute(null);
            TestApp.WaitFor(() => !login.IsRegister);
            // After a successful registration the page goes back to login mode with the user name
            // cleared, so LogIn has to type it again.
            Assert.Null(login.UserName);
            Online.LogIn();

            TestApp.WaitFor(() => settings.UserText == "Ann Walker");
            Assert.True(settings.IsLoggedIn);
            // A successful login closes its modal page and leaves no page stacked over the main
            // page.
            Assert.Empty(Online.Modals);
            settings.LogoutCommand.Execute(null);
            TestApp.WaitFor(() => !settings.IsLoggedIn);
            Assert.Equal("Not logged in", settings.UserText);
        }

        [Fact]
        public async Task UploadFromTheListLogsInFirstAndShowsUploaded()
        {
            await using var service = await Online.StartService();
            using var test = Online.StartApp();
            // The account is registered but not logged in, so the upload first opens the login
            // page. The upload goes on only after LogIn completes.
            await Online.Register();
            var item = Online.AddWorkout("Lunch run");
            Assert.Equal("PENDING UPLOAD", item.UploadText);

            item.UploadCommand.Execute(item);
            Online.LogIn();

            TestApp.WaitFor(() => item.UploadText == "UPLOADED");
            // The upload also marks the stored workout as Done, not only the list item's text.
            Assert.Equal(WorkoutUploadStatus.Done, TestApp.Resolve<IRepository<Workout>>().GetAll().Single().UploadStatus);
            var track = (await TestApp.Resolve<IOnlineTracksService>().GetWorkouts(null)).Single();
            // AddWorkout sets no workout type, and the service receives the track as Running.
            Assert.Equal(("Lunch run", "Running"), (track.Description, track.TrackType));
        }

        [Fact]
        public async Task UploadFromHomeLogsInFirstThenSendsTheLoadedWorkout()
        {
            await using var service = await Online.StartService();
            using var test = Online.StartApp();
            await Online.Register();
            var item = Online.AddWorkout("Evening run");
            // ContinueCommand opens the home screen as a modal with this workout loaded. The wait
            // makes sure it is on top before the upload command is used.
            item.ContinueCommand.Execute(item);
            var home = TestApp.Resolve<HomeViewModel>();
            TestApp.WaitFor(() => Online.Modals.LastOrDefault() is HomeView);

            Assert.True(home.UploadWorkoutCommand.CanExecute(null));
            home.UploadWorkoutCommand.Execute(null);
            Online.LogIn();

            var online = TestApp.Resolve<IOnlineTracksService>();
            IEnumerable<TrackViewModel> tracks = null;
            // This polls the service inside the wait until a track shows up. The list is captured
            // by the closure for the checks below.
            TestApp.WaitFor(() => (tracks = online.GetWorkouts(null).Result)?.Any() == true);
            var track = tracks.Single();
            // The workout's 2224 m, which is also 2 × 1.112 km between its points, arrives as 2.22
            // km after rounding. The track's UTC date parses back to the workout's start time.
            Assert.Equal(("Evening run", "Running", 2.22m, item.StartTime), (track.Description, track.TrackType, Math.Round(track.Distance, 2), DateTime.Parse(track.UtcDate)));
            // Uploading from home does not close the home screen.
            Assert.IsType<HomeView>(Online.Modals.Last());
        }

        [Fact]
        public async Task ShareWithoutTokenUsesTheSharingLoginAndHandsTheLinkToTheShareSheet()
        {
            await using var service = await Online.StartService();
            using var test = Online.StartApp();
            var item = Online.AddWorkout("Hill run");

            // No account was ever registered, yet sharing works without a login page. The app uses
            // the service's sharing account instead.
            item.ShareCommand.Execute(item);

            TestApp.WaitFor(() => test.Printed.Contains("share: "));
            // Each share uploads the workout again and links to the new track. The first gets id 1
            // and the share from home below gets id 2, which is why the sharing account ends up
            // holding two "Hill run" tracks.
            Assert.EndsWith($": {service.Urls.First()}/TrackerService/Track/Shared/1", test.Printed.Trim());
            Assert.Empty(Online.Modals);
            item.ContinueCommand.Execute(item);
            TestApp.WaitFor(() => Online.Modals.LastOrDefault() is HomeView);
            TestApp.Resolve<HomeViewModel>().ShareWorkoutCommand.Execute(null);
            TestApp.WaitFor(() => test.Printed.Contains("Share completed!"));
            Assert.Contains($"share: Track My Trails Workout: {service.Urls.First()}/TrackerService/Track/Shared/2", test.Printed);
            await TestApp.Resolve<IOnlineTracksService>().Login(TrackerServiceApp.SharingUser, TrackerServiceApp.SharingPassword);
            Assert.Equal(new[] { "Hill run", "Hill run" }, (await TestApp.Resolve<IOnlineTracksService>().GetWorkouts(null)).Select(t => t.Description));
        }

        [Fact]
        public async Task DownloadAsksThenChecksThePurchaseAndImportsMissingWorkoutsOldestFirstWhenPaid()
        {
            await using var service = await Online.StartService();
            using var test = Online.StartApp();
            var online = await Online.Register(true);
            await online.Upload(Online.Track("newer", new DateTime(2024, 5, 2, 8, 0, 0), 100, 110));
            await online.Upload(Online.Track("older", new DateTime(2024, 5, 1, 8, 0, 0), 100, 90));
            var list = TestApp.Resolve<WorkoutListViewModel>();
            var workouts = TestApp.Resolve<IRepository<Workout>>();

            TestApp.Answer("y");
            list.DownloadWorkoutsCommand.Execute(null);
            Assert.Contains("alert: Download: Are you sure", test.Printed);
            // The user confirms with "y", but the default billing refuses the payment, so nothing
            // is imported.
            Assert.Contains("Unable to process payment.", test.Printed);
            Assert.Empty(workouts.GetAll());

            // The second paid run has to import nothing, since both tracks are already local. The
            // wait counts completions: after run 1, splitting on "Download complete" gives 2
            // pieces (2 > 1), and after run 2 it gives 3 (3 > 2).
            for (var run = 1; run <= 2; run++)
            {
                TestApp.Answer("y");
                Online.Paid(() => list.DownloadWorkoutsCommand.Execute(null), () => test.Printed.Split("Download complete").Length > run && !list.IsInitializingWorkouts);
            }

            // The tracks were uploaded newer first, but the older one gets the lower local id, so
            // the import goes oldest first. The list below still shows the newest first.
            Assert.Equal(new[] { "older", "newer" }, workouts.GetAll().OrderBy(w => w.Id).Select(w => w.Description));
            Assert.Equal(new[] { "newer", "older" }, list.Workouts.Select(w => w.Description));
        }

        [Fact]
        public async Task AFailedDownloadEndsSoTheNextTapAsksAgain()
        {
            await using var service = await Online.StartService();
            using var test = Online.StartApp();
            // Logging in and then out leaves no token, so the paid download fails.
            await (await Online.Register(true)).Logout();
            var list = TestApp.Resolve<WorkoutListViewModel>();
            var states = new ConcurrentQueue<bool>();
            TestApp.Resolve<IWorkoutService>().DownloadStatusChanged += started => states.Enqueue(started);
            TestApp.Answer("y");
            // The wait ends once the service reports the download has stopped (false) and the list
            // is no longer busy.
            Online.Paid(() => list.DownloadWorkoutsCommand.Execute(null), () => states.Contains(false) && !list.IsInitializingWorkouts);

            list.DownloadWorkoutsCommand.Execute(null);
            // Two "Are you sure" prompts split the output into 3 pieces. This proves the failed
            // download ended, so the next tap asks again instead of being ignored.
            Assert.Equal(3, test.Printed.Split("alert: Download: Are you sure").Length);
        }

        [Fact]
        public async Task PushStoresTheDeviceIdShowsANotificationAndOpensStatsForSevenDays()
        {
            using var test = Online.StartApp();
            var settings = TestApp.Resolve<ISettings>();
            string deviceId = null;
            OneSignal.Current.IdsAvailable((id, token) => deviceId = id);
            // The id that push registration hands out is the one stored in settings.
            Assert.Equal(deviceId, settings.PushId);

            await PushNotifications.PushNotification(settings.PushId, "Your week in numbers");
            Assert.Contains(": Your week in numbers [OK]", test.Printed);

            // The opened notification carries stats = 7. The test then makes the main page
            // disappear and reappear, and expects the third tab with a "7 days" filter.
            OneSignal.Current.NotificationOpened(new OSNotificationOpenedResult { notification = new OSNotification { payload = new OSNotificationPayload { additionalData = new Dictionary<string, object> { { "stats", 7 } } } } });
            test.App.MainPage.SendDisappearing();
            test.App.MainPage.SendAppearing();
            var tabs = TestApp.Resolve<TabbedPage>();
            Assert.Same(tabs.Children[2], tabs.CurrentPage);
            Assert.Equal("7 days", TestApp.Resolve<StatsViewModel>().FilterDescription);
        }

        [Fact]
        public async Task UploadedWorkoutsAreListedSearchedSelectedAndDeleted()
        {
            await using var service = await Online.StartService();
            using var test = Online.StartApp();
            var online = await Online.Register(true);
            foreach (var (name, day) in new[] { ("Morning run", 1), ("Evening walk", 2), ("Morning ride", 3) })
            {
                await online.Upload(Online.Track(name, new DateTime(2024, 5, day, 8, 0, 0), 100, 100));
            }

            // The page is built directly over the logged-in service instead of being reached by
            // navigation.
            var page = new UploadedWorkoutsView { BindingContext = new UploadedWorkoutsViewModel(online) };
            var model = (UploadedWorkoutsViewModel)page.BindingContext;
            var list = page.FindByName<ListView>("list");
            // The count label is found only by its place in the layout: the single Label inside
            // the single StackLayout of the page's Grid. Rearranging that view breaks this lookup.
            var count = ((Grid)page.Content).Children.OfType<StackLayout>().Single().Children.OfType<Label>().Single();
            TestApp.WaitFor(() => (list.ItemsSource as List<UploadedWorkoutInfo>)?.Count == 3 && count.Text == "3 workouts");
            // "MORNING" matches both morning tracks regardless of case. The ride from day 3 comes
            // before the run from day 1, newest first.
            model.Search = "MORNING";
            Assert.Equal(new[] { "Morning ride", "Morning run" }, ((List<UploadedWorkoutInfo>)list.ItemsSource).Select(t => t.Track.Description));
            model.EditCommad.Execute(null);
            Assert.Equal((true, "fas-check-square"), (model.ShowEditMode, model.EditImage));
            model.SelectAllCommand.Execute(null);
            model.DeleteCommand.Execute(null);

            // The count drops to "0 workouts" while the search still filters on "MORNING".
            // Clearing the search shows the one remaining walk, and the service holds only that
            // walk too.
            TestApp.WaitFor(() => model.WorkoutsCount == "0 workouts" && !model.IsInitializing);
            model.Search = null;
            Assert.Equal("Evening walk", ((List<UploadedWorkoutInfo>)list.ItemsSource).Single().Track.Description);
            Assert.Equal("Evening walk", (await online.GetWorkouts(null)).Single().Description);
        }

        [Fact]
        public async Task LegacyUploadReportsLoginErrorThenSuccessWithAnAccount()
        {
            await using var service = await Online.StartService();
            using var test = Online.StartApp();
            await Online.Register();
            var workout = Online.AddWorkout("Old site run").Workout;
            // The concrete WorkoutService is needed to reach the legacy upload and its
            // UploadStatusChanged event. That event reports back on its own, so each result is
            // taken from a blocking collection with a 10 second limit.
            var workoutService = (WorkoutService)TestApp.Resolve<IWorkoutService>();
            var results = new BlockingCollection<UploadResultType>();
            workoutService.UploadStatusChanged += (sender, result) => results.Add(result);
            var settings = TestApp.Resolve<ISettings>();

            (settings.Username, settings.Password) = ("ann@example.com", "wrong");
            workoutService.SportyPalOldUpload(workout);
            Assert.True(results.TryTake(out var first, 10000));
            settings.Password = "secret";
            workoutService.SportyPalOldUpload(workout);
            Assert.True(results.TryTake(out var second, 10000));

            Assert.Equal((UploadResultType.LoginError, UploadResultType.UploadSuccess), (first, second));
            // This reads the same TrackerApp/preferences.json layout that Preferences writes under
            // the test's data folder. The password must not appear in that file.
            Assert.DoesNotContain("secret", System.IO.File.ReadAllText(System.IO.Path.Combine(test.Folder, "TrackerApp", "preferences.json")));
        }

        [Fact]
        public void RemoveAdsStaysUnpaidAndTheAboutRateAppsAndWebsiteLinksOpen()
        {
            using var test = Online.StartApp();
            var settings = TestApp.Resolve<SettingsViewModel>();

            settings.RemoveAdsCommand.Execute(null);
            Assert.Contains("Unable to process payment.", test.Printed);
            // The failed purchase leaves the app not ad-free.
            Assert.False(TestApp.Resolve<ISettings>().IsAdFree);
            settings.AboutCommand.Execute(null);
            // About is pushed on the navigation stack, not shown as a modal.
            var about = Assert.IsType<AboutView>(Application.Current.MainPage.Navigation.NavigationStack.Last());
            ((AboutViewModel)about.BindingContext).LinkMidanexCommand.Execute(null);
            settings.RateCommand.Execute(null);
            settings.AppsCommand.Execute(null);
            settings.WebsiteCommand.Execute(null);

            // The four link actions must print in exactly the order they ran, one line each, with
            // nothing printed between them.
            Assert.Contains($"open https://www.product-site.example/{Environment.NewLine}store review: {RatePopUp.appId}{Environment.NewLine}open https://www.product-site.example/apps{Environment.NewLine}open https://www.routelog.example/", test.Printed);
        }
    }

    static class Online
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, and Urls then gives the real address. The
        /// tracker service gets the "/TrackerService" base, while the legacy upload gets the bare
        /// root. Neither variable is cleared here.
        /// </summary>
        public static async Task<WebApplication> StartService()
        {
            var service = TrackerServiceApp.Build(0);
            await service.StartAsync();
            Environment.SetEnvironmentVariable("TRACKER_SERVICE_URL", service.Urls.First() + "/TrackerService");
            Environment.SetEnvironmentVariable("SPORTYPAL_URL", service.Urls.First());
            return service;
        }

        public static TestApp StartApp()
        {
            var test = new TestApp();
            Preferences.Set("Version", "1");
            // Start returns the same TestApp, so the caller disposes it.
            return test.Start();
        }

        public static async Task<IOnlineTracksService> Register(bool login = false)
        {
            var online = TestApp.Resolve<IOnlineTracksService>();
            Assert.True(await online.Register(new RegisterBindingModel { Email = "ann@example.com", Password = "secret", ConfirmPassword = "secret", FirstName = "Ann", LastName = "Walker" }));
            // When login is false, the || stops early and no login is tried. When it is true, the
            // login must succeed.
            Assert.True(!login || await online.Login("ann@example.com", "secret"));
            return online;
        }

        // billing that answers a purchase as bought, until the action is done
        public static void Paid(Action action, Func<bool> done)
        {
            // The billing is replaced only while the action runs and the wait lasts.
            CrossInAppBilling.Current = new PaidBilling();
            try
            {
                action();
                TestApp.WaitFor(done);
            }
            finally
            {
                // The finally block restores a new InAppBillingImplementation even if the wait
                // fails, so later purchases are refused again.
                CrossInAppBilling.Current = new InAppBillingImplementation();
            }
        }

        public static IReadOnlyList<Page> Modals => Application.Current.MainPage.Navigation.ModalStack;

        /// <summary>
        /// This fails unless the newest modal page is the login view.
        /// </summary>
        public static LoginViewModel LoginPage() => (LoginViewModel)Assert.IsType<LoginView>(Modals.Last()).BindingContext;

        public static void LogIn()
        {
            var login = LoginPage();
            (login.UserName, login.Password) = ("ann@example.com", "secret");
            login.LoginCommand.Execute(null);
        }

        // 3 points 0.01° of longitude (1.112 km) and 10 minutes apart on the equator, the first a minute after the start
        public static WorkoutItemViewModel AddWorkout(string description)
        {
            var start = new DateTime(2024, 5, 1, 8, 0, 0);
            var points = Enumerable.Range(0, 3).Select(i => new Models.Point { Longitude = 0.01 * i, Altitude = 100, DateTime = start.AddMinutes(1 + 10 * i) });
            TestApp.Resolve<IRepository<Workout>>().Add(new Workout { Description = description, StartTime = start, Distance = 2224, Points = points.ToList() });
            // Single() needs the list to hold just this workout, so AddWorkout can be called only
            // once per test.
            return TestApp.Resolve<WorkoutListViewModel>().Workouts.Single();
        }

        // a point per elevation, 0.01° of longitude and 10 minutes apart on the equator
        public static TrackBindingModel Track(string description, DateTime start, params decimal[] elevations) => new TrackBindingModel
        {
            Description = description,
            TrackType = "Walking",
            StartTime = start,
            Points = elevations.Select((e, i) => new PointViewModel { Longitude = 0.01m * i, Elevation = e, TimeUtc = start.AddMinutes(10 * i).ToUniversalTime().ToString("o") }).ToList()
        };

        /// <summary>
        /// It reports no earlier purchases and marks any product bought as Purchased, and connect
        /// and acknowledge always succeed.
        /// </summary>
        class PaidBilling : IInAppBilling
        {
            public Task<bool> ConnectAsync(bool enablePendingPurchases = true) => Task.FromResult(true);
            public Task DisconnectAsync() => Task.CompletedTask;
            public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) => Task.FromResult(Enumerable.Empty<InAppBillingPurchase>());
            public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType) => Task.FromResult(new InAppBillingPurchase { ProductId = productId, State = PurchaseState.Purchased });
            public Task<bool> AcknowledgePurchaseAsync(string purchaseToken) => Task.FromResult(true);
        }
    }
}
