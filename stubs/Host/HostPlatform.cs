// Stand-in for the phone host's platform layer: what the Android platform project gives Xamarin.Forms.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TrackerApp.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TrackerApp.Host
{
    /// <summary>
    /// Brings Xamarin.Forms up without a phone: platform services, the platform services the app
    /// resolves, and answers to the app's dialogs, each read by the answer function (null means the
    /// input has ended: cancel).
    /// </summary>
    public class HostPlatform : IPlatformServices, ISystemResourcesProvider, IForegroundService, INotificationUpdateService, IHelperService
    {
        readonly Func<string> readAnswer;

        HostPlatform(Func<string> readAnswer)
        {
            this.readAnswer = readAnswer;
        }

        public static void Init(Func<string> readAnswer)
        {
            var platform = new HostPlatform(readAnswer);
            Device.PlatformServices = platform;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(platform);
            DependencyService.RegisterSingleton<IForegroundService>(platform);
            DependencyService.RegisterSingleton<INotificationUpdateService>(platform);
            DependencyService.RegisterSingleton<IHelperService>(platform);

            MessagingCenter.Subscribe<Page, AlertArguments>(platform, "Xamarin.SendAlert", (page, args) =>
            {
                Console.WriteLine($"alert: {args.Title}: {args.Message} [{string.Join("/", new[] { args.Accept, args.Cancel }.Where(b => b != null))}]");
                var answer = platform.readAnswer();
                args.SetResult(args.Accept != null && answer == "y");
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(platform, "Xamarin.ShowActionSheet", (page, args) =>
            {
                Console.WriteLine($"action sheet: {args.Title} [{string.Join("/", args.Buttons)}]");
                args.SetResult(platform.readAnswer() ?? args.Cancel);
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(platform, "Xamarin.SendPrompt", (page, args) =>
            {
                Console.WriteLine($"prompt: {args.Title}: {args.Message}");
                args.SetResult(platform.readAnswer());
            });

            // A 480 x 800 phone at density 1: the width the AutoScale controls take as reference.
            App.ScreenWidth = 480;
            App.ScreenHeight = 800;
            App.Density = 1;
        }

        public bool IsInvokeRequired => false;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            // Runs the action at once on the calling thread, even a timer thread; Android instead
            // posts it to the main thread.
            action();
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            // Callbacks run on a thread-pool thread here, not on the main thread as on Android.
            timer = new Timer(_ =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }, null, interval, interval);
        }

        public void OpenUriAction(Uri uri)
        {
            // Only prints the address; Android hands it to another app to open.
            Console.WriteLine($"open {uri}");
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            return size switch
            {
                NamedSize.Micro => 10,
                NamedSize.Small or NamedSize.Caption => 12,
                NamedSize.Medium => 16,
                NamedSize.Large or NamedSize.Subtitle => 20,
                NamedSize.Title or NamedSize.Header => 24,
                _ => 14
            };
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);

        /// <summary>
        /// Null here, where Android gives the app an isolated store.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => null;

        /// <summary>
        /// Every view measures 0 by 0 here, whereas Android measures the native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));

        public Ticker CreateTicker() => new HostTicker();

        public void QuitApplication() => Environment.Exit(0);

        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        public void StartService() => Console.WriteLine("foreground service: start");

        public void StopService() => Console.WriteLine("foreground service: stop");

        public void SetText(string text) => Console.WriteLine($"notification: {text}");

        public void SetStatusBarStyle() => Console.WriteLine("status bar style");

        class HostTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer() => timer = new Timer(_ => SendSignals(), null, 0, 16);

            protected override void DisableTimer() => timer?.Dispose();
        }
    }
}
