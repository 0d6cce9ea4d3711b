/*
 * Turns raw device location updates into a filtered stream of positions for a running track, and
 * checks location permissions before listening. Start checks permissions and begins listening.
 * Each update then passes an accuracy and speed gate, a Kalman filter and a jump check before it
 * becomes GPSData and GpsChanged is raised. Stop clears GPSData and ends the listener. The cached
 * accuracy threshold follows the settings through the SettingsChanged subscription, and turning
 * battery saver on triggers a warning.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Permissions = Xamarin.Essentials.Permissions;
using PermissionStatus = Xamarin.Essentials.PermissionStatus;
using TrackerApp.Interfaces;

namespace TrackerApp.Core
{
    public class GpsService : IGpsService
    {
        IGeolocator gpsWatcher;
        ISettings settings;
        /// <summary>
        /// Constructed with 3. GpsWatcher_PositionChanged replaces it with a fresh filter after
        /// repeated rejected fixes, so its state only lasts until such a reset.
        /// </summary>
        KalmanFilter kalmanFilter = new KalmanFilter(3);

        bool isEnabled;
        bool isRunning;
        string status;

        /// <summary>
        /// Copies of the settings thresholds. accuracyThreshold gates every incoming fix, and both
        /// are re-read whenever settings raise SettingsChanged.
        /// </summary>
        int accuracyThreshold;
        int movementThreshold;

        /// <summary>
        /// Run start as milliseconds of ticks, set when listening starts. Each fix's timestamp
        /// minus this value is the time delta passed to the filter.
        /// </summary>
        double runStartTimeInMillis;

        /// <summary>
        /// Raised with a null sender and null args, so handlers must read GPSData to get the new
        /// fix.
        /// </summary>
        public event EventHandler GpsChanged;

        public GpsService(ISettings settings)
        {
            this.settings = settings;
            this.accuracyThreshold = settings.AccuracyThreshold;
            this.movementThreshold = settings.MovementThreshold;

            gpsWatcher = CrossGeolocator.Current;
            this.settings.SettingsChanged += SettingsChanged;
            gpsWatcher.PositionChanged += GpsWatcher_PositionChanged;
            gpsWatcher.PositionError += GpsWatcher_PositionError;

            Battery.EnergySaverStatusChanged += Battery_EnergySaverStatusChanged;

            isEnabled = true;

            AllPoints = new List<Position>();
            KalmanPoints = new List<Position>();
        }

        /// <summary>
        /// Only the switch to On is handled. It shows a dialog on the main thread, and also speaks
        /// a warning if voice notifications are enabled and a run is in progress. Any exception
        /// thrown while showing or speaking the warning is caught and ignored.
        /// </summary>
        private void Battery_EnergySaverStatusChanged(object sender, EnergySaverStatusChangedEventArgs e)
        {
            try
            {
                if (e.EnergySaverStatus == EnergySaverStatus.On)
                {
                    Device.BeginInvokeOnMainThread(() => Container.Resolve<IDialogMessage>()
                    .DisplayAlert("Battery Saver Warning", "Your batter saver is on and background tracking is limited. Please turn off battery saver or keep your screen on and Track My Trails app in foreground or your tracking may be incomplete.", false));

                    if (this.settings.VoiceNotification && this.isRunning)
                    {
                        // The speech task is discarded, so the handler does not wait for speaking
                        // to finish.
                        _ = TextToSpeech.SpeakAsync("Battery Saver Warning! Your batter saver is on and background tracking is limited for Track My Trails app. Please turn off the battery saver.");
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true only when location-when-in-use is granted and geolocation is both enabled
        /// and available. The permission argument only shapes the dialog wording; the status
        /// checked and requested is always LocationWhenInUse. Every false path either shows a
        /// dialog or finds no main page to show one on.
        /// </summary>
        public async Task<bool> CheckPermissions(Permission permission)
        {
            var locWhenInUse = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

            var fromSettings = false;
            if (locWhenInUse != PermissionStatus.Granted)
            {
                // On iOS no runtime request is made here. The user is offered the app settings,
                // and false is returned whichever button is pressed, so the permission must be
                // granted there and the check run again.
                if (Device.RuntimePlatform == "iOS")
                {
                    var title = $"{permission} Permission";
                    var question = $"To use this app the {permission} permission is required. Please go into Settings and turn on {permission} for the app.";
                    var positive = "Settings";
                    var negative = "Maybe Later";
                    var task = Application.Current?.MainPage?.DisplayAlert(title, question, positive, negative);
                    if (task == null)
                        return false;

                    var result = await task;
                    if (result)
                        CrossPermissions.Current.OpenAppSettings();
                    return false;
                }

                // On other platforms the runtime request is made. fromSettings forces the recheck
                // below even when the request reports Granted.
                locWhenInUse = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                fromSettings = true;
            }

            // Re-reads the status after a request. If it is still not granted, the user is offered
            // the app settings and the call fails.
            if (fromSettings || locWhenInUse != PermissionStatus.Granted)
            {
                var newLocWhenInUse = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                if (newLocWhenInUse != PermissionStatus.Granted)
                {
                    var title = $"{permission} Permission";
                    var question = $"To use the app the {permission} permission is required.";
                    var positive = "Settings";
                    var negative = "Maybe Later";
                    var task = Application.Current?.MainPage?.DisplayAlert(title, question, positive, negative);
                    if (task == null)
                        return false;

                    var result = await task;
                    if (result)
                        CrossPermissions.Current.OpenAppSettings();
                    return false;
                }
            }

            // Permission alone is not enough: the location service must be switched on and
            // present, otherwise an alert is shown and false is returned.
            if (!gpsWatcher.IsGeolocationEnabled)
            {
                await Application.Current?.MainPage?.DisplayAlert("Location disabled", "Please enable your location in device settings first.", "OK");
                return false;
            }

            if (!gpsWatcher.IsGeolocationAvailable)
            { 
                await Application.Current?.MainPage?.DisplayAlert("Location disabled", "Please enable your location in device settings first.", "OK");
                return false;
            }

            return true;
        }

        void GpsWatcher_PositionError(object sender, PositionErrorEventArgs e)
        {
        }

        void GpsWatcher_PositionChanged(object sender, PositionEventArgs e)
        {
            // The gate accepts only fixes whose accuracy is a number in (0, accuracyThreshold] and
            // whose speed is below 67. For example, with a threshold of 20, a fix with accuracy 25
            // goes to the else branch and clears GPSData.
            if (!double.IsNaN(e.Position.Accuracy) &&
                e.Position.Accuracy <= accuracyThreshold &&
                e.Position.Accuracy > 0 &&
                e.Position.Speed < 67)
            {
                float processNoise;

                // Milliseconds since run start; a fix stamped 90 s after Start gives 90000.
                var timestampInMillis = TimeSpan.FromTicks(e.Position.Timestamp.Ticks).TotalMilliseconds;
                var timeDelta = timestampInMillis - runStartTimeInMillis;
                // Process noise follows the reported speed, with 3 used when the device reports
                // zero speed. For example, speed 1.4 gives a noise of 1.4.
                if (e.Position.Speed == 0)
                {
                    processNoise = 3; // default 3meters if speed 0
                }
                else
                {
                    processNoise = (float)e.Position.Speed; // set to speed
                }

                kalmanFilter.Process(e.Position.Latitude, e.Position.Longitude, (float)e.Position.Accuracy, timeDelta, processNoise);

                var lat = kalmanFilter.GetLat();
                var lng = kalmanFilter.GetLng();

                // Distance between the filtered estimate and the raw fix, converted from
                // kilometres to metres.
                var kalmanDistance = Location.CalculateDistance(lat, lng, e.Position.Latitude, e.Position.Longitude, DistanceUnits.Kilometers) * 1000; // meters
                // A gap of more than 60 m rejects the fix. On the fourth rejection in a row (count
                // 4 > 3), the filter is replaced by a new one, so later fixes build a new estimate
                // instead of being compared with the old one.
                if (kalmanDistance > 60)
                {
                    kalmanFilter.consecutiveRejectCount++;                  
                    if (kalmanFilter.consecutiveRejectCount > 3)
                    {
                        kalmanFilter = new KalmanFilter(3);
                    }
                    return;
                }

                // An accepted fix resets the rejection run, so only consecutive jumps lead to a
                // filter reset.
                kalmanFilter.consecutiveRejectCount = 0;

                // Fixes with speed at or below 0.15 pass the filter but leave GPSData and
                // listeners untouched, so standing still produces no updates.
                if (e.Position.Speed > 0.15)
                {
                    GPSData = e.Position;
                    // Negative altitudes are clamped to 0. GPSData is the event's own Position
                    // object, so the clamp changes that object in place.
                    if (this.GPSData.Altitude < 0)
                    {
                        this.GPSData.Altitude = 0;
                    }

                    RefreshGpsData();
                }
            }
            else
            {
                // A fix failing the accuracy or speed gate clears GPSData without raising
                // GpsChanged.
                GPSData = null;
            }
        }

        public List<Position> AllPoints { get; set; }

        public List<Position> KalmanPoints { get; set; }

        public bool IsEnabled
        {
            get { return isEnabled; }
        }

        public bool IsRunning
        {
            get { return isRunning; }
        }

        public string Status
        {
            get { return status; }
        }

        /// <summary>
        /// Last accepted moving fix. It is null after Stop or after a fix that failed the accuracy
        /// or speed gate.
        /// </summary>
        public Position GPSData { get; private set; }

        /// <summary>
        /// Returns true only when permissions pass and the listener reports it started. A
        /// successful start also resets both point lists and the run start time used for filter
        /// time deltas.
        /// </summary>
        public async Task<bool> Start()
        {
            var isGPSPermissionEnabled = await CheckPermissions(Permission.LocationAlways);
            if (isGPSPermissionEnabled)
            {
                // isRunning is set before listening begins; only the exception path below sets it
                // back to false.
                this.isRunning = true;
                if (Device.RuntimePlatform == "iOS")
                {
                    gpsWatcher.DesiredAccuracy = -2;
                }
                
                try
                {
                    // Requests updates at most every 5 seconds and only after moving the settings'
                    // movement threshold. Heading is included, background updates are allowed, and
                    // deferral uses the same distance.
                    var isListening = await gpsWatcher.StartListeningAsync(TimeSpan.FromSeconds(5), settings.MovementThreshold, true, new ListenerSettings()
                    {
                        ActivityType = ActivityType.Fitness,
                        AllowBackgroundUpdates = true,
                        DeferralDistanceMeters = settings.MovementThreshold,
                        PauseLocationUpdatesAutomatically = true,
                        ShowsBackgroundLocationIndicator = true
                    });

                    if (isListening)
                    {
                        this.AllPoints = new List<Position>();
                        this.KalmanPoints = new List<Position>();
                        this.runStartTimeInMillis = TimeSpan.FromTicks(DateTime.Now.Ticks).TotalMilliseconds;
                        return true;
                    }

                    await Application.Current?.MainPage?.DisplayAlert("Location disabled", "Please enable your location in device settings first.", "OK");
                    return false;
                }
                catch
                {
                    // Any exception while starting is answered with the location permission
                    // dialog, offering the app settings before returning false.
                    var title = "Location Permission";
                    var question = "To use this app the location permission is required. Please go into Settings and turn on Location for the app.";
                    var positive = "Settings";
                    var negative = "Maybe Later";
                    var task = Application.Current?.MainPage?.DisplayAlert(title, question, positive, negative);
                    if (task == null)
                    {
                        this.isRunning = false;
                        return false;
                    }

                    var result = await task;
                    if (result)
                        CrossPermissions.Current.OpenAppSettings();
                    this.isRunning = false;
                }
            }            

            return false;
        }

        /// <summary>
        /// Clears GPSData and the running flag at once; stopping the listener is started without
        /// being awaited.
        /// </summary>
        public void Stop()
        {
            GPSData = null;
            this.isRunning = false;
            gpsWatcher.StopListeningAsync();
        }

        void RefreshGpsData()
        {
            if (GpsChanged != null)
            {
                GpsChanged(null, null);
            }
        }

        /// <summary>
        /// Keeps the cached thresholds in step with settings, so a changed accuracy threshold
        /// applies from the next fix without restarting.
        /// </summary>
        void SettingsChanged(object sender, EventArgs e)
        {
            accuracyThreshold = settings.AccuracyThreshold;
            movementThreshold = settings.MovementThreshold;
        }
    }
}
