/*
 * Backs the settings page. Each preference property reads and writes the injected ISettings, and
 * each command is made on first read and then reused. A preference setter returns early on an
 * equal value; otherwise it stores the value, calls RefreshSettings and only then raises
 * PropertyChanged. Login state is derived from the stored token: logging out clears it, and a
 * "LoggedIn" message from LoginViewModel runs ShowAccount, which copies the account's names in.
 * Both paths end in OnAccountChanged, so the page re-reads IsLoggedIn and UserText.
 */
using System;
using System.Threading.Tasks;
using Plugin.StoreReview;
using TrackerApp.Core;
using TrackerApp.Interfaces;
using TrackerApp.Views;
using Xamarin.Forms;

namespace TrackerApp.ViewModels
{
    /// <summary>
    /// View model for the settings screen: the account, the preferences (each written through
    /// ISettings and announced with RefreshSettings) and the about links.
    /// </summary>
    public class SettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// The single store behind every preference and the account fields; the properties below
        /// read from it on each get rather than keeping their own copies.
        /// </summary>
        private readonly ISettings settings;
        /// <summary>
        /// Used for logout and for reading the account's names after a login.
        /// </summary>
        private readonly IOnlineTracksService service;
        private readonly IWorkoutService workoutService;
        /// <summary>
        /// Handed to PaymentService so it can show purchase messages.
        /// </summary>
        private readonly IDialogMessage dialogMessage;

        /// <summary>
        /// Backing fields for the lazily made commands; each stays null until its property is first
        /// read.
        /// </summary>
        private Command loginCommand;
        private Command logoutCommand;
        private Command websiteCommand;
        private Command removeAdsCommand;
        private Command aboutCommand;
        private Command rateCommand;
        private Command appsCommand;

        public SettingsViewModel(ISettings settings, IOnlineTracksService service, IWorkoutService workoutService, IDialogMessage dialogMessage)
        {
            this.settings = settings;
            this.service = service;
            this.workoutService = workoutService;
            this.dialogMessage = dialogMessage;

            // A successful login shows the account's name.
            MessagingCenter.Subscribe<LoginViewModel>(this, "LoggedIn", async (sender) => await this.ShowAccount());
        }

        /// <summary>
        /// Any non-empty token counts as logged in; logout sets it to empty, which turns this
        /// false.
        /// </summary>
        public bool IsLoggedIn => !string.IsNullOrEmpty(this.settings.Token);

        /// <summary>
        /// The names are joined with one space, so an empty last name leaves a trailing space;
        /// since this is computed on each get, the page sees new names only after OnAccountChanged
        /// raises this property.
        /// </summary>
        public string UserText => this.IsLoggedIn ? $"{this.settings.FirstName} {this.settings.LastName}" : "Not logged in";

        public Command LoginCommand
        {
            get
            {
                // Created on first read and cached, so repeated binding reads get the same Command
                // instance.
                if (this.loginCommand == null)
                {
                    // The account text is updated by the LoggedIn message handler set up in the
                    // constructor, not by this call.
                    this.loginCommand = new Command(async () => await this.workoutService.ShowLoginView(null));
                }

                return this.loginCommand;
            }
        }

        public Command LogoutCommand
        {
            get
            {
                if (this.logoutCommand == null)
                {
                    this.logoutCommand = new Command(async () =>
                    {
                        // The service logout is awaited first; if it throws, the lines below do
                        // not run and the stored token and names stay as they were.
                        await this.service.Logout();
                        this.settings.Token = string.Empty;
                        this.settings.FirstName = string.Empty;
                        this.settings.LastName = string.Empty;
                        // Announces the cleared account to the other ISettings readers before the
                        // page's own properties are raised.
                        this.settings.RefreshSettings();
                        this.OnAccountChanged();
                    });
                }

                return this.logoutCommand;
            }
        }

        public Command WebsiteCommand
        {
            get
            {
                if (this.websiteCommand == null)
                {
                    this.websiteCommand = new Command(() => Device.OpenUri(new Uri("https://www.routelog.example")));
                }

                return this.websiteCommand;
            }
        }

        public Command RemoveAdsCommand
        {
            get
            {
                if (this.removeAdsCommand == null)
                {
                    this.removeAdsCommand = new Command(async () =>
                    {
                        // PaymentService shows its own message when the purchase fails.
                        var result = await PaymentService.MakePurchase("removeads", this.dialogMessage);
                        // Only a successful purchase marks the app ad-free; otherwise IsAdFree
                        // keeps its value.
                        if (result.Success)
                        {
                            this.settings.IsAdFree = true;
                            this.settings.RefreshSettings();
                        }
                    });
                }

                return this.removeAdsCommand;
            }
        }

        public Command AboutCommand
        {
            get
            {
                if (this.aboutCommand == null)
                {
                    this.aboutCommand = new Command(async () =>
                    {
                        try
                        {
                            // A new AboutViewModel is made for each opening, and any exception
                            // from the push is dropped, so a failed navigation leaves the settings
                            // screen in place.
                            await Application.Current.MainPage.Navigation.PushAsync(new AboutView { BindingContext = new AboutViewModel() });
                        }
                        catch
                        {
                        }
                    });
                }

                return this.aboutCommand;
            }
        }

        public Command RateCommand
        {
            get
            {
                if (this.rateCommand == null)
                {
                    // Uses the same store id constant as RatePopUp, but unlike RatePopUp's rate
                    // button this does not set IsRated.
                    this.rateCommand = new Command(() => CrossStoreReview.Current.OpenStoreReviewPage(RatePopUp.appId));
                }

                return this.rateCommand;
            }
        }

        public Command AppsCommand
        {
            get
            {
                if (this.appsCommand == null)
                {
                    this.appsCommand = new Command(() => Device.OpenUri(new Uri("https://www.product-site.example/apps")));
                }

                return this.appsCommand;
            }
        }

        public bool UnitsInMetric
        {
            get => this.settings.UnitsInMetric;
            set
            {
                // Every preference below follows this pattern: compare, store, then
                // OnSettingChanged with its own property name.
                if (this.settings.UnitsInMetric == value)
                {
                    return;
                }

                this.settings.UnitsInMetric = value;
                this.OnSettingChanged(nameof(this.UnitsInMetric));
            }
        }

        public int AccuracyThreshold
        {
            get => this.settings.AccuracyThreshold;
            set
            {
                if (this.settings.AccuracyThreshold == value)
                {
                    return;
                }

                // No range check: any int the page writes, including zero or a negative number, is
                // stored and announced.
                this.settings.AccuracyThreshold = value;
                this.OnSettingChanged(nameof(this.AccuracyThreshold));
            }
        }

        public int MovementThreshold
        {
            get => this.settings.MovementThreshold;
            set
            {
                if (this.settings.MovementThreshold == value)
                {
                    return;
                }

                // Stored without bounds, as with AccuracyThreshold.
                this.settings.MovementThreshold = value;
                this.OnSettingChanged(nameof(this.MovementThreshold));
            }
        }

        public bool PowerSaveMode
        {
            get => this.settings.PowerSaveMode;
            set
            {
                if (this.settings.PowerSaveMode == value)
                {
                    return;
                }

                this.settings.PowerSaveMode = value;
                this.OnSettingChanged(nameof(this.PowerSaveMode));
            }
        }

        public bool AutoPause
        {
            get => this.settings.AutoPause;
            set
            {
                if (this.settings.AutoPause == value)
                {
                    return;
                }

                this.settings.AutoPause = value;
                this.OnSettingChanged(nameof(this.AutoPause));
            }
        }

        public bool SoundNotification
        {
            get => this.settings.SoundNotification;
            set
            {
                if (this.settings.SoundNotification == value)
                {
                    return;
                }

                this.settings.SoundNotification = value;
                this.OnSettingChanged(nameof(this.SoundNotification));
            }
        }

        public bool VoiceNotification
        {
            get => this.settings.VoiceNotification;
            set
            {
                if (this.settings.VoiceNotification == value)
                {
                    return;
                }

                this.settings.VoiceNotification = value;
                this.OnSettingChanged(nameof(this.VoiceNotification));
            }
        }

        public bool MapAutoZoom
        {
            get => this.settings.MapAutoZoom;
            set
            {
                if (this.settings.MapAutoZoom == value)
                {
                    return;
                }

                this.settings.MapAutoZoom = value;
                this.OnSettingChanged(nameof(this.MapAutoZoom));
            }
        }

        /// <summary>
        /// Asks the user for their weight in kilograms and stores it when it is a positive number;
        /// a cancelled or invalid answer leaves the weight as it was.
        /// </summary>
        public async Task UpdateUserInfo()
        {
            // A cancelled prompt gives null, which TryParse rejects.
            var text = await Application.Current.MainPage.DisplayPromptAsync("Weight", "Your weight in kg, for the calories burned:", keyboard: Keyboard.Numeric);
            // TryParse uses the current culture; where the decimal mark is a point, "72.5" gives
            // 72.5 and is kept, while "0", "-3" or "abc" fail the test and nothing is stored.
            if (float.TryParse(text, out float weight) && weight > 0)
            {
                this.settings.Weight = weight;
                // Weight has no bound property here, so RefreshSettings alone announces it and no
                // PropertyChanged is raised.
                this.settings.RefreshSettings();
            }
        }

        /// <summary>
        /// Reads the account's names from the service into the settings. Failures are swallowed,
        /// since this runs from a message handler; the text then shows what is stored.
        /// </summary>
        private async Task ShowAccount()
        {
            try
            {
                // A null result leaves the stored names untouched.
                var account = await this.service.GetAccountInfo(false);
                if (account != null)
                {
                    this.settings.FirstName = account.FirstName;
                    this.settings.LastName = account.LastName;
                    // The account's email is stored as the username.
                    this.settings.Username = account.Email;
                    this.settings.RefreshSettings();
                }
            }
            catch
            {
            }

            // Runs even after a failure or a null account, so the page re-reads IsLoggedIn and
            // UserText from whatever is stored.
            this.OnAccountChanged();
        }

        private void OnAccountChanged()
        {
            // Both are raised because UserText depends on the token, through IsLoggedIn, as well
            // as on the names.
            this.OnPropertyChanged(nameof(this.IsLoggedIn));
            this.OnPropertyChanged(nameof(this.UserText));
        }

        /// <summary>
        /// Tells the other settings readers (GpsService, WorkoutViewModel, the lists) and the page.
        /// The setters skip unchanged values, since the page's two-way bindings write back what
        /// they read.
        /// </summary>
        private void OnSettingChanged(string propertyName)
        {
            this.settings.RefreshSettings();
            this.OnPropertyChanged(propertyName);
        }
    }
}
