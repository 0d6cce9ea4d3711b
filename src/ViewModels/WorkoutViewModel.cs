/*
 * Records a live GPS workout and keeps its running figures for views to read. Each position the
 * GPS service reports goes through AddPoint, which appends it to Points and updates distance,
 * climb, descent, speed and elevation. Every fifth point, AddPoint also saves a snapshot through
 * settings, and each point redraws the route on Map. Three System.Threading timers share the
 * timing state: durationTimer adds wall-clock time to elapsedTime, autoPauseTimer halts that timer
 * after 120 seconds without a point when auto pause is on, and uiRefreshTimer raises
 * WorkoutChanged each second on the main thread. Time only accumulates after Start or Resume has
 * run; Stop halts all three timers, Reset clears the figures, and LoadWorkout fills them from a
 * stored workout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Maps;
using Plugin.Geolocator.Abstractions;
using Plugin.SimpleAudioPlayer;
using TrackerApp.Core;
using TrackerApp.Interfaces;
using Position = Plugin.Geolocator.Abstractions.Position;

namespace TrackerApp.ViewModels
{
    public class WorkoutViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Ticks once a second while recording. Change(0, Timeout.Infinite) queues one more tick
        /// straight away before the timer goes idle.
        /// </summary>
        Timer durationTimer;
        Timer uiRefreshTimer;
        Timer autoPauseTimer;
        /// <summary>
        /// Accumulated recording time. OnDurationTick adds to it and copies it into duration, which
        /// is what the Duration property and the snapshots read.
        /// </summary>
        TimeSpan elapsedTime;
        /// <summary>
        /// This is the reference time for the next duration tick, not the workout start. Each tick
        /// adds the time since this value and then moves it to now. While paused, the auto-pause
        /// tick keeps moving it forward, so the paused stretch is not added later.
        /// </summary>
        DateTime startedTime;
        /// <summary>
        /// Total duration at the moment the last whole kilometer or mile was crossed.
        /// </summary>
        TimeSpan lastElapsedTime;

        IGpsService gpsService;
        ISettings settings;
        IWorkout workout;

        /// <summary>
        /// Total distance in meters, built from per-segment values rounded to whole meters.
        /// </summary>
        double distance = 0;
        double averageSpeed = 0;
        double calories = 0;
        TimeSpan duration;
        double climbed = 0;
        double descended = 0;
        double maximumSpeed = 0;
        double minElevation = 0;
        double maxElevation = 0;
        /// <summary>
        /// Wall-clock start and stop of the workout. Reset sets both to DateTime.MinValue, which
        /// Start treats as not started.
        /// </summary>
        DateTime started;
        DateTime stopped;
        double elevation = 0;
        double speed = 0;
        double horizontalAccuracy = 0;
        double verticalAccuracy = 0;
        /// <summary>
        /// Distance covered since the last whole-unit crossing, in kilometers or miles depending on
        /// settings.UnitsInMetric, left unrounded. It drops by 1 each time it reaches 1.
        /// </summary>
        double lastDistance = 0;

        bool powerSaveMode;
        bool autoPause;
        /// <summary>
        /// True while auto pause has halted durationTimer. It is cleared on resume, when auto pause
        /// is turned off, and by Reset and LoadWorkout.
        /// </summary>
        bool paused;
        bool soundNotification;
        /// <summary>
        /// Local time at which the last GPS position arrived. The 120-second auto-pause gap is
        /// measured from here.
        /// </summary>
        DateTime lastPointDateTime;

        private const double AUTOPAUSEINSECONDS = 120;
        /// <summary>
        /// Dividing kilometers by this value gives miles, so 5 km / 1.609 is about 3.11 mi.
        /// </summary>
        private const float KilometersToMiles = 1.609f;

        #endregion

        #region Properties

        private Command selectMapTypeCommand;
        /// <summary>
        /// Created on first use and cached after that.
        /// </summary>
        public Command SelectMapTypeCommand => selectMapTypeCommand ?? (selectMapTypeCommand = new Command(SelectMapType));

        public Xamarin.Forms.Maps.Map Map { get; set; }
        public Timer DurationTimer => durationTimer;
        /// <summary>
        /// Positions in arrival order. Reset and LoadWorkout replace the list rather than clearing
        /// it, so a reference taken earlier still points at the old list.
        /// </summary>
        public List<Position> Points { get; private set; }
        public double Distance => distance;
        public double AverageSpeed => averageSpeed;
        public double MaximumSpeed => maximumSpeed;
        public double MinElevation => minElevation;
        public double MaxElevation => maxElevation;
        public double Calories => calories;
        public TimeSpan Duration => duration;
        public double Climbed => climbed;
        public double Descended => descended;
        public DateTime Started => started;
        public DateTime Stopped => stopped;
        public WorkoutType Type { get; set; }
        public string Description { get; set; }
        public double Elevation => elevation;
        public double Speed => speed;
        public IGpsService GpsService => gpsService;
        /// <summary>
        /// Needs at least two points and a positive distance; a single point has no segment to
        /// export.
        /// </summary>
        public bool IsExportable => Points.Count > 1 && Distance > 0;

        public double HorizontalAccuracy => horizontalAccuracy;
        public double VerticalAccuracy => verticalAccuracy;

        public double LastDistance => lastDistance;
        public TimeSpan LastElapsedTime => lastElapsedTime;

        /// <summary>
        /// Raised with null event args in two ways: from the UI timer on the main thread, and from
        /// GPS events on whichever thread the GPS service raises them on.
        /// </summary>
        public event EventHandler WorkoutChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Only subscribes to the GPS and settings events and copies three settings into fields. No
        /// timer runs until Start or Resume.
        /// </summary>
        public WorkoutViewModel(IGpsService gpsService, ISettings settings)
        {
            this.gpsService = gpsService;
            this.settings = settings;
            workout = null;

            Points = new List<Position>();

            // init params from settings
            settings.SettingsChanged += SettingsChanged;
            powerSaveMode = settings.PowerSaveMode;
            autoPause = settings.AutoPause;
            soundNotification = settings.SoundNotification;

            // Every position reaches AddPoint through this handler.
            this.gpsService.GpsChanged += gpsService_GpsChanged;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds point to existing workout
        /// and if necessary calculates 
        /// total workout parameteres
        /// </summary>
        /// <param name="point">an instance of Position class with valied GPS data</param>
        private void AddPoint(Position point)
        {
            // The position is appended before any figure is computed, so Points[Count - 2] below
            // is the previous position.
            Points.Add(point);

            // A single point has no segment, so the first point only seeds the extremes and the
            // readings in the else branch.
            if (Points.Count > 1)
            {
                Position lastPoint = Points[Points.Count - 2];

                // Each segment is converted to meters and rounded before it is added: 0.0127 km
                // becomes 12.7 m and adds 13. A segment shorter than half a meter adds nothing.
                distance += Math.Round(GeolocatorUtils.CalculateDistance(point, lastPoint, GeolocatorUtils.DistanceUnits.Kilometers) * 1000, 0);
                // Kept separately in the user's units without rounding, so the whole-unit split
                // below follows what the user sees rather than the rounded meter total.
                lastDistance += GeolocatorUtils.CalculateDistance(point, lastPoint, settings.UnitsInMetric ? GeolocatorUtils.DistanceUnits.Kilometers : GeolocatorUtils.DistanceUnits.Miles);

                // Every fifth point, altitude is compared with the point four places earlier
                // (index Count - 5) instead of with each neighbor, which evens out small jitter.
                if (Points.Count % 5 == 0 && Points.Count >= 5)
                {
                    Position p = Points[Points.Count - 5];
                    // A missing (NaN) or zero altitude at either end counts as no change. Example:
                    // 102.4 m now and 98.0 m then gives Round(4.4) = 4 m climbed.
                    double altitudeChange = double.IsNaN(point.Altitude) || double.IsNaN(p.Altitude) || point.Altitude == 0 || p.Altitude == 0 ? 0 : Math.Round(point.Altitude - p.Altitude, 0);
                    climbed += altitudeChange > 0 ? altitudeChange : 0;
                    descended += altitudeChange < 0 ? -altitudeChange : 0;

                    // Builds a snapshot of the workout so far and hands it to
                    // settings.SerializeWorkout. The figures come from the fields, so the average
                    // speed is the value from before this point, since it is recomputed further
                    // down. The duration drops fractions of a second. Any failure in this block is
                    // swallowed, so recording goes on.
                    try
                    {
                        // store changes
                        Models.Workout workout = new Models.Workout
                        {
                            AverageSpeed = this.AverageSpeed,
                            Distance = this.Distance,
                            Duration = new TimeSpan(this.Duration.Days, this.Duration.Hours, this.Duration.Minutes, this.Duration.Seconds),
                            MaxElevation = this.MaxElevation,
                            MaxSpeed = this.MaximumSpeed,
                            MinElevation = this.MinElevation,
                            StartTime = this.Started,
                            StopTime = this.Stopped,
                            TotalClimb = this.Climbed,
                            TotalDescend = this.Descended,
                            UploadStatus = WorkoutUploadStatus.Pending,
                            Type = this.Type
                        };
                        // A stored weight of 0 falls back to 75.
                        var weight = settings.Weight == 0 ? 75 : settings.Weight;
                        // The snapshot copies every point recorded so far, so its size grows with
                        // the workout.
                        foreach (Position position in Points)
                        {
                            workout.Points.Add(new Models.Point { DateTime = position.Timestamp.DateTime, Latitude = position.Latitude, Longitude = position.Longitude, Altitude = position.Altitude, Speed = position.Speed });
                        }
                        
                        var met = GetMetIndex(workout);
                        // Calories are minutes × MET × 3.5 × weight / 200. Example: 30 minutes at
                        // MET 8.0 and 75 kg gives 30 × (28 × 75 / 200) = 315. The field keeps the
                        // fraction; the snapshot stores it truncated to an int.
                        this.calories = workout.Duration.TotalMinutes * ((met * 3.5) * weight / 200.0);
                        workout.Calories = (int)this.calories;

                        settings.SerializeWorkout(workout);
                    }
                    catch { }
                }

                // Both guards keep the division below from running at the very start, when
                // distance or time is still 0.
                if (distance > 0 && duration.TotalSeconds > 0)
                {
                    // Meters per second times 3600 / 1000 gives km/h, rounded to two places.
                    // Example: 1500 m in 600 s is 2.5 m/s, which gives 9 km/h.
                    averageSpeed = Math.Round((distance / duration.TotalSeconds * 3600) / 1000, 2);
                }

                // A whole kilometer or mile has been covered since the last split. Subtracting 1
                // instead of zeroing keeps the overshoot, so 1.03 becomes 0.03 and later splits
                // don't drift.
                if (lastDistance >= 1)
                {
                    lastDistance--;
                    // Records the total duration at the split, not the length of the split itself.
                    lastElapsedTime = TimeSpan.FromSeconds(duration.TotalSeconds);

                    // The total is rounded to a whole unit to pick singular or plural wording.
                    // 1040 m gives "1" and "kilometer passed"; 2010 m gives "2 kilometers passed".
                    // In miles, 3300 m / 1000 / 1.609 is about 2.05, which gives "2 miles passed".
                    if ((settings.UnitsInMetric ? string.Format("{0:0}", (Distance / 1000)) : string.Format("{0:0}", (Distance / 1000 / KilometersToMiles))) == "1")
                    {
                        if (settings.VoiceNotification)
                        {
                            try
                            {
                                // SpeakAsync is not awaited, so AddPoint carries on while the
                                // speech plays. The catch only sees exceptions thrown before its
                                // task is returned.
                                TextToSpeech.SpeakAsync((settings.UnitsInMetric ? string.Format("{0:0}", (Distance / 1000)) : string.Format("{0:0}", (Distance / 1000 / KilometersToMiles))) + (settings.UnitsInMetric ? " kilometer passed" : " mile passed"));
                            }
                            catch { }
                        }

                    }
                    else
                    {
                        if (settings.VoiceNotification)
                        {
                            try
                            {
                                TextToSpeech.SpeakAsync((settings.UnitsInMetric ? string.Format("{0:0}", (Distance / 1000)) : string.Format("{0:0}", (Distance / 1000 / KilometersToMiles))) + (settings.UnitsInMetric ? " kilometers passed" : " miles passed"));
                            }
                            catch { }
                        }
                    }

                }
                // Elevation, speed and accuracy are updated only from readings that are present; a
                // NaN reading leaves the previous value.
                if (!double.IsNaN(point.Altitude))
                {
                    // Rounded to whole meters before it feeds the minimum, the maximum and the
                    // notification text.
                    elevation = Math.Round(point.Altitude, 0);
                    // A stored min of 0 counts as unset, so the first real elevation replaces it; a
                    // zero reading leaves it as it is.
                    minElevation = elevation == 0 ? minElevation : minElevation > elevation ? elevation : minElevation == 0 ? elevation : minElevation;
                    // The maximum takes a zero reading as it is, unlike the minimum.
                    maxElevation = maxElevation < elevation ? elevation : maxElevation;
                    // A zero reading is replaced by the previous point's altitude for display.
                    // That value is also written back into the stored position, so a later
                    // five-point climb comparison that reaches back to this point sees it instead
                    // of 0. This runs after the minimum and maximum, which already saw the zero.
                    if (elevation == 0)
                    {
                        elevation = lastPoint.Altitude;
                        if (elevation != 0)
                        {
                            Points[Points.Count - 1].Altitude = elevation;
                        }
                    }
                }

                if (!double.IsNaN(point.Speed))
                {
                    // Speed arrives in meters per second; × 3600 / 1000 gives km/h, so 2.5 m/s
                    // becomes 9 km/h.
                    speed = Math.Round(point.Speed * 3600 / 1000, 2);
                    maximumSpeed = maximumSpeed < speed ? speed : maximumSpeed;
                }

                if (!double.IsNaN(point.Accuracy))
                {
                    horizontalAccuracy = point.Accuracy;
                }

                if (!double.IsNaN(point.AltitudeAccuracy))
                {
                    verticalAccuracy = point.AltitudeAccuracy;
                    // On Android, a vertical accuracy of 0 is replaced by the horizontal one, as
                    // long as that is known.
                    if (verticalAccuracy == 0 && horizontalAccuracy != 0 && Device.RuntimePlatform == "Android")
                    {
                        verticalAccuracy = horizontalAccuracy;
                    }
                }
            }
            else
            {
                // The first point seeds the extremes and readings, and missing values become 0. A
                // 0 minimum is then treated as unset by the minimum logic above, so the first real
                // elevation replaces it.
                minElevation = Double.IsNaN(point.Altitude) ? 0 : point.Altitude;
                maxElevation = Double.IsNaN(point.Altitude) ? 0 : point.Altitude;
                speed = Double.IsNaN(point.Speed) ? 0 : Math.Round(point.Speed * 3600 / 1000, 2);
                maximumSpeed = Double.IsNaN(point.Speed) ? 0 : speed;
                verticalAccuracy = Double.IsNaN(point.AltitudeAccuracy) ? 0 : point.AltitudeAccuracy;
                horizontalAccuracy = Double.IsNaN(point.Accuracy) ? 0 : point.Accuracy;
            }

            // update notification value for Android platform
            if (Device.RuntimePlatform == "Android" && !settings.PowerSaveMode)
            {
                // Outside power save mode, each point refreshes the Android notification text.
                // Failures to resolve or update the service are swallowed.
                try
                {
                    if (settings.UnitsInMetric)
                    {
                        Container.Resolve<INotificationUpdateService>().SetText(String.Format("Distance: {0:0.00} km, Elevation: {1:0} m, Accuracy: {2:0} m", distance / 1000, elevation, horizontalAccuracy));
                    }
                    else
                    {
                        // Dividing meters by 0.3048 gives feet, so 100 m is about 328 ft.
                        float metersToFeet = 0.3048006f;
                        Container.Resolve<INotificationUpdateService>().SetText(String.Format("Distance: {0:0.00} mi, Elevation: {1:0} ft, Accuracy: {2:0} ft", distance / 1000 / KilometersToMiles, elevation / metersToFeet, horizontalAccuracy / metersToFeet));
                    }
                }
                catch { }
            }

            // The whole route is redrawn for every point, the first one included.
            DrawWorkout();
        }
        /// <summary>
        /// Returns a MET value from the activity type and average speed in km/h. Types not covered
        /// by a table fall through to 5.0.
        /// </summary>
        private double GetMetIndex(Models.Workout track)
        {
			// Each table is read from the top, so a speed takes the first band it falls in.
			// Cycling at 18 km/h skips < 15.9, stops at < 19 and gives 6.8.
			if (track.Type == WorkoutType.Cycling)
			{
                if (track.AverageSpeed < 10)
                {
                    return 3.5;
                }
                else if (track.AverageSpeed < 15.9)
                {
                    return 5.8;
                }
                else if (track.AverageSpeed < 19)
                {
                    return 6.8;
                }
                else if (track.AverageSpeed < 22.2)
                {
                    return 8.0;
                }
                else if (track.AverageSpeed < 25.4)
                {
                    return 10.0;
                }
                else if (track.AverageSpeed <= 32)
                {
                    return 12.0;
                }
                else if (track.AverageSpeed > 32)
                {
                    return 15.8;
                }
			}
			else if (track.Type == WorkoutType.Walking)
			{
                    // Walking bounds are inclusive: exactly 5.3 km/h gives 3.5, while 5.31 gives
                    // 4.3.
                    if (track.AverageSpeed <= 3.4)
                    {
                        return 2.0;
                    }
                    else if (track.AverageSpeed <= 4.0)
                    {
                        return 2.8;
                    }
                    else if (track.AverageSpeed <= 4.6)
                    {
                        return 3.0;
                    }
                    else if (track.AverageSpeed <= 5.3)
                    {
                        return 3.5;
                    }
                    else if (track.AverageSpeed <= 5.8)
                    {
                        return 4.3;
                    }
                    else if (track.AverageSpeed <= 6.6)
                    {
                        return 5.0;
                    }
                    else if (track.AverageSpeed <= 7.4)
                    {
                        return 7.0;
                    }
                    else if (track.AverageSpeed <= 8.2)
                    {
                        return 8.3;
                    }
                    else if (track.AverageSpeed > 8.2)
                    {
                        return 9.5;
                    }
			}
            else if (track.Type == WorkoutType.Hiking)
            {
                 // Hiking has four bands that sit above walking at the same speed: 4.0 km/h gives
                 // 7.3 here but 2.8 when walking.
                 if (track.AverageSpeed <= 3.4)
                    {
                        return 5.3;
                    }
                    else if (track.AverageSpeed <= 4.6)
                    {
                        return 7.3;
                    }
                    else if (track.AverageSpeed <= 5.4)
                    {
                        return 8.0;
                    } 
                    else if (track.AverageSpeed > 5.4)
                    {
                        return 9.0;
                    }
            } 
            else if (track.Type == WorkoutType.Running)
			{
                // Running ends in a plain else, so any speed above 20.8 km/h gives 23.0. Example:
                // 10 km/h passes 9.6, stops at 10.7 and gives 10.5.
                if (track.AverageSpeed <= 5.5)
                {
                    return 4.6;
                }
                else if (track.AverageSpeed <= 6.6)
                {
                    return 6.0;
                }
                else if (track.AverageSpeed <= 8.0)
                {
                    return 8.3;
                }
                else if (track.AverageSpeed <= 8.4)
                {
                    return 9.0;
                }
                else if (track.AverageSpeed <= 9.6)
                {
                    return 9.8;
                }
                else if (track.AverageSpeed <= 10.7)
                {
                    return 10.5;
                }
                else if (track.AverageSpeed <= 11.2)
                {
                    return 11.0;
                }
                else if (track.AverageSpeed <= 12.0)
                {
                    return 11.8;
                }
                else if (track.AverageSpeed <= 12.8)
                {
                    return 11.8;
                }
                else if (track.AverageSpeed <= 13.8)
                {
                    return 12.3;
                }
                else if (track.AverageSpeed <= 14.4)
                {
                    return 12.8;
                }
                else if (track.AverageSpeed <= 16.0)
                {
                    return 14.5;
                }
                else if (track.AverageSpeed <= 17.6)
                {
                    return 16;
                }
                else if (track.AverageSpeed <= 19.2)
                {
                    return 19;
                }
                else if (track.AverageSpeed <= 20.8)
                {
                    return 19.8;
                }
                else
                {
                    return 23.0;
                }

			}
            // Reached by any other workout type, and by any speed that no cycling, walking or
            // hiking band catches, such as NaN.
            return 5.0;
        }
        /// <summary>
        /// Rebuilds the route as one polyline from all points on every call. It does nothing until
        /// Map is assigned, and any map exception is swallowed.
        /// </summary>
        private void DrawWorkout()
        {
            if (Map == null)
            {
                return;
            }
            try
            {
                if (this.Points.Count > 0)
                {
                    // Line width is 5 on iOS and 10 on other platforms.
                    Xamarin.Forms.Maps.Polyline route = new Polyline() { StrokeWidth = Device.RuntimePlatform == "iOS" ? 5 : 10, StrokeColor = Color.FromHex("#1BA1E2") };

                    // Points are joined in timestamp order, which can differ from the order they
                    // arrived in.
                    Points.OrderBy(p => p.Timestamp).ToList().ForEach(p => { route.Geopath.Add(new Xamarin.Forms.Maps.Position(p.Latitude, p.Longitude)); });
                    
                    // With auto zoom on, the view is fitted to the bounding box of all points.
                    if (settings.MapAutoZoom)
                    {
                        double minLat = Points.Min(p => p.Latitude);
                        double maxLat = Points.Max(p => p.Latitude);

                        double minLon = Points.Min(p => p.Longitude);
                        double maxLon = Points.Max(p => p.Longitude);

                        double centerLat = (minLat + maxLat) / 2;
                        double centerLon = (minLon + maxLon) / 2;

                        // This is the distance from corner to corner of the bounding box, and half
                        // of it becomes the radius. A box with a 4 km diagonal gives a 2 km radius
                        // around its center, and a single point gives a radius of 0.
                        double distance = GeolocatorUtils.CalculateDistance(minLat, minLon, maxLat, maxLon, GeolocatorUtils.DistanceUnits.Kilometers);

                        // Clearing first removes the previous route along with any other map
                        // element, so the map only ever shows this one polyline.
                        Map.MapElements.Clear();
                        Map.MapElements.Add(route);
                        MapSpan mapSpan = MapSpan.FromCenterAndRadius(new Xamarin.Forms.Maps.Position(centerLat, centerLon), Xamarin.Forms.Maps.Distance.FromKilometers(distance / 2));
                        Map.MoveToRegion(mapSpan);
                    }
                    else
                    {
                        Map.MapElements.Clear();
                        Map.MapElements.Add(route);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs every second and adds the time 
        /// passed since the last tick to elapsedtime 
        /// </summary>
        /// <param name="state">null</param>
        private void OnDurationTick(object state)
        {
            try
            {                
                // Adds the real time since the previous tick rather than a fixed second, so a late
                // tick loses nothing. Example: with startedTime at 10:00:00, a tick at 10:00:01.2
                // adds 1.2 s.
                elapsedTime = elapsedTime.Add(TimeSpan.FromTicks(DateTime.Now.Ticks - startedTime.Ticks));
                startedTime = DateTime.Now;
                duration = TimeSpan.FromSeconds(elapsedTime.TotalSeconds);
            }
            catch { }
        }

        /// <summary>
        /// Raise event to refresh
        /// workout state in view models
        /// that are connected to WorkoutViewModel
        /// </summary>
        /// <param name="state">null</param>
        private void OnUIRefreshTimer_Tick(object state)
        {
            // Timer callbacks run on thread-pool threads, so the event is sent to the main thread,
            // where handlers can touch the UI.
            Device.BeginInvokeOnMainThread(() =>
            {
                RefreshWorkout();
            });
        }

        /// <summary>
        /// Runs every second and computes 
        /// time between last recorded point and current time
        /// If elapsed time are bigger than timeout in seconds
        /// the workout starts to delay time in elapsedTime variable 
        /// while there is no new point. When new point are recieved
        /// workout resumes adding time to variable elapsedTime
        /// </summary>
        /// <param name="state">null</param>
        private void OnAutoPauseTimer_Tick(object state)
        {
            try
            {
                // Timing pauses once auto pause is on and 120 seconds have passed without a new
                // point.
                if (autoPause && DateTime.Now.Subtract(lastPointDateTime).TotalSeconds >= AUTOPAUSEINSECONDS)
                {
                    if (durationTimer != null && !paused)
                    {
                        paused = true;
                        // Due time 0 queues one more duration tick at once, and after that the
                        // timer stays idle until resumed.
                        durationTimer.Change(0, Timeout.Infinite);
                        if (settings.VoiceNotification)
                        {
                            try
                            {
                                TextToSpeech.SpeakAsync("Workout auto paused");
                            }
                            catch { }
                        }
                    }
                }
                else if (autoPause)
                {
                    // When points are arriving again (a gap under 120 s), timing restarts and the
                    // first tick comes straight away.
                    if (durationTimer != null && paused)
                    {
                        paused = false;
                        durationTimer.Change(0, 1000);
                        if (settings.VoiceNotification)
                        {
                            try
                            {
                                TextToSpeech.SpeakAsync("Workout resumed");
                            }
                            catch { }
                        }
                    }
                }
                // While paused, startedTime follows the clock every second, so when the duration
                // timer restarts, its first tick does not count the paused stretch.
                if (paused)
                {
                    startedTime = DateTime.Now;
                }
            }
            catch { }
        }

        /// <summary>
        /// Raises event if any properties have been
        /// changed in workout view model class instance 
        /// </summary>
        private void RefreshWorkout()
        {
            // Nothing happens when no view has subscribed.
            if (WorkoutChanged != null)
            {
                WorkoutChanged(this, null);
            }
        }

        #region TimerMethods
        /// <summary>
        /// Initializes a timer for workout view 
        /// model UI refresh. If power save mode is set
        /// to true the timer stops and until 
        /// UI model is not changed
        /// </summary>
        private void InitUIRefreshTimer()
        {
            // In power save mode, the one-second refresh stops. WorkoutChanged is then raised only
            // by a GPS event or by Stop, Reset or LoadWorkout.
            if (!powerSaveMode)
            {
                // The timer is created without a schedule and started by Change, so the same
                // Change call serves both first creation and restart.
                if (uiRefreshTimer == null)
                {
                    uiRefreshTimer = new Timer(new TimerCallback(OnUIRefreshTimer_Tick));
                    uiRefreshTimer.Change(0, 1000);
                }
                else
                {
                    uiRefreshTimer.Change(0, 1000);
                }
            }
            else
            {
                if (uiRefreshTimer != null)
                {
                    // Due time 0 fires one last refresh before the timer goes idle.
                    uiRefreshTimer.Change(0, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Initializes a timer for autopause functuinality
        /// If autopase is set to false the timer will shut down
        /// </summary>
        private void InitAutoPauseTimer()
        {
            // The timer is created on the first enable and reused after that, as with the UI
            // refresh timer.
            if (autoPause)
            {
                if (autoPauseTimer == null)
                {
                    autoPauseTimer = new Timer(new TimerCallback(OnAutoPauseTimer_Tick));
                    autoPauseTimer.Change(0, 1000);
                }
                else
                {
                    autoPauseTimer.Change(0, 1000);
                }
            }
            else
            {
                if (autoPauseTimer != null)
                {
                    autoPauseTimer.Change(0, Timeout.Infinite);
                    // Turning auto pause off while paused restarts timing straight away.
                    if (durationTimer != null && paused)
                    {
                        durationTimer.Change(0, 1000);
                        paused = false;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Plays an audio file into the device's speakers
        /// </summary>
        /// <param name="media">name of the embedded audio resource</param>
        private void PlayAudioFile(string media)
        {
            try
            {
                var player = Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.Current;

                var assembly = IntrospectionExtensions.GetTypeInfo(GetType()).Assembly;
                // The resource is looked up as "TrackerApp." plus the name, so "sound.wav" becomes
                // "TrackerApp.sound.wav". A missing resource or any player error is swallowed.
                using (Stream audioStream = assembly.GetManifestResourceStream("TrackerApp." + media))
                {
                    player.Load(audioStream);
                    player.Play();
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Applies the chosen type to Map when there is one and stores the label in
        /// settings.MapType. Cancel, or dismissing the sheet, matches no case and changes nothing.
        /// </summary>
        private async void SelectMapType()
        {
            string res = await App.Current.MainPage.DisplayActionSheet("Select map type:", "Cancel", null, new string[] {"Street", "Satellite", "Hybrid"});
            switch(res)
            {
                case "Street":
                    if (Map != null)
                    {
                        Map.MapType = MapType.Street;
                    }
                    settings.MapType = res;
                    break;
                case "Satellite":
                    if (Map != null)
                    {
                        Map.MapType = MapType.Satellite;
                    }
                    settings.MapType = res;
                    break;
                case "Hybrid":
                    if (Map != null)
                    {
                        Map.MapType = MapType.Hybrid;
                    }
                    settings.MapType = res;
                    break;
            }
        }
        #region Events

        /// <summary>
        /// Raises recieved GPS position from service class
        /// </summary>
        /// <param name="sender">get service type</param>
        /// <param name="e">null</param>
        void gpsService_GpsChanged(object sender, EventArgs e)
        {
            // GPSData can be null; WorkoutChanged is raised either way.
            if (gpsService.GPSData != null)
            {
                AddPoint(gpsService.GPSData);
                // The auto-pause check runs before lastPointDateTime moves, so the gap it measures
                // still ends at the previous point. Leaving a pause therefore happens on the next
                // autoPauseTimer tick, which sees the new timestamp.
                OnAutoPauseTimer_Tick(sender);
                lastPointDateTime = DateTime.Now;
                if (soundNotification)
                {
                    // With sound notification on, a sound plays for every point.
                    PlayAudioFile("sound.wav");
                }
            }

            RefreshWorkout();
        }

        /// <summary>
        /// Raises when settings are changed 
        /// updates all the fields that are connected
        /// to settings
        /// </summary>
        /// <param name="sender">get settings type</param>
        /// <param name="e">null</param>
        void SettingsChanged(object sender, EventArgs e)
        {
            // Copies the three settings the timers depend on, then applies them again so changes
            // to power save and auto pause take effect right away.
            powerSaveMode = settings.PowerSaveMode;
            autoPause = settings.AutoPause;
            soundNotification = settings.SoundNotification;
            InitUIRefreshTimer();
            InitAutoPauseTimer();
        }

        #endregion

        #region Public Mehtods
        /// <summary>
        /// Nothing starts unless gpsService.Start reports success.
        /// </summary>
        public async void Start()
        {
            if (await gpsService.Start())
            {

                // The start time is reset and elapsed time cleared only when there are no points
                // and Started is not today. After Reset, Started is DateTime.MinValue and the list
                // is empty, so this always holds. Restarting a loaded or recorded workout on the
                // same day keeps its accumulated time.
                if (Started.Date != DateTime.Now.Date && Points.Count == 0)
                {
                    started = DateTime.Now;
                    elapsedTime = new TimeSpan();
                }
                // Set before the timer starts, so the first duration tick adds only the time from
                // here on.
                startedTime = DateTime.Now;
                lastPointDateTime = DateTime.Now;
                if (durationTimer == null)
                {
                    // Due time 0 ticks at once, then every second.
                    durationTimer = new Timer(new TimerCallback(OnDurationTick), null, 0, 1000);
                }
                else
                {
                    durationTimer.Change(0, 1000);
                }

                InitAutoPauseTimer();
                InitUIRefreshTimer();
            }
        }

        /// <summary>
        /// Same as Start, except that started and elapsedTime are never reset, so timing continues
        /// from the stored duration.
        /// </summary>
        public async void Resume()
        {
            if (await gpsService.Start())
            {
                startedTime = DateTime.Now;
                lastPointDateTime = DateTime.Now;
                if (durationTimer == null)
                {
                    durationTimer = new Timer(new TimerCallback(OnDurationTick), null, 0, 1000);
                }
                else
                {
                    durationTimer.Change(0, 1000);
                }

                InitAutoPauseTimer();
                InitUIRefreshTimer();
            }
        }

        /// <summary>
        /// Stops GPS and all three timers, and sets stopped to the current time on every call. Each
        /// Change(0, Timeout.Infinite) queues one last tick.
        /// </summary>
        public void Stop()
        {
            gpsService.Stop();
            if (uiRefreshTimer != null)
            {
                uiRefreshTimer.Change(0, Timeout.Infinite);
            }
            if (autoPauseTimer != null)
            {
                autoPauseTimer.Change(0, Timeout.Infinite);
            }
            stopped = DateTime.Now;
            // The null check covers a Stop that comes before any Start.
            durationTimer?.Change(0, Timeout.Infinite);
            RefreshWorkout();
        }

        /// <summary>
        /// Clears the figures and the points but leaves the timers, Type, Description and the
        /// loaded workout as they are. A duration timer that is still running keeps adding to the
        /// cleared time.
        /// </summary>
        public void Reset()
        {
            Points = new List<Position>();
            distance = 0;
            averageSpeed = 0;
            calories = 0;
            duration = new TimeSpan();
            elapsedTime = new TimeSpan();
            climbed = 0;
            descended = 0;
            minElevation = 0;
            maxElevation = 0;
            maximumSpeed = 0;
            speed = 0;
            elevation = 0;
            verticalAccuracy = 0;
            horizontalAccuracy = 0;
            started = DateTime.MinValue;
            stopped = DateTime.MinValue;
            paused = false;
            lastDistance = 0;
            lastElapsedTime = new TimeSpan();

            RefreshWorkout();
        }

        /// <summary>
        /// Fills every figure from a stored workout so it can be shown or continued. Calories start
        /// at 0, and live readings such as speed and accuracy are cleared.
        /// </summary>
        public void LoadWorkout(IWorkout workout)
        {
            this.workout = workout;

            Type = workout.Type;
            distance = workout.Distance;
            Description = workout.Description;
            averageSpeed = workout.AverageSpeed;
            calories = 0;
            duration = workout.Duration;
            elapsedTime = workout.Duration;
            climbed = workout.TotalClimb;
            descended = workout.TotalDescend;
            minElevation = workout.MinElevation;
            maxElevation = workout.MaxElevation;
            maximumSpeed = workout.MaxSpeed;
            speed = 0;
            elevation = 0;
            verticalAccuracy = 0;
            horizontalAccuracy = 0;
            started = workout.StartTime;
            stopped = workout.StopTime;
            paused = false;
            // The split reference is the whole loaded duration and lastDistance starts at 0, so
            // the next split is counted from the end of the loaded workout.
            lastElapsedTime = TimeSpan.FromSeconds(duration.TotalSeconds);
            lastDistance = 0;

            Points = new List<Position>();

            // Only position, time, altitude and speed are carried over; Models.Point has no
            // accuracy values.
            foreach (Models.Point point in workout.Points)
            {
                Points.Add(new Plugin.Geolocator.Abstractions.Position(point.Latitude, point.Longitude)
                {
                    Timestamp = point.DateTime,
                    Altitude = point.Altitude,
                    Speed = point.Speed
                });
            }
            
            RefreshWorkout();
            // Drawn after the refresh. If Map is still null, nothing is drawn until the next
            // AddPoint.
            DrawWorkout();
        }

        #endregion

        #endregion
    }
}
