/*
 * Wraps one recorded workout for the list and details pages, exposing its figures, charts, splits
 * and user actions. Unit-dependent properties read settings.UnitsInMetric on every access and
 * divide the workout's values to get miles or feet when it is off. The two charts and Paces walk
 * the track points in pairs, adding up the distance between neighbours. Commands are created
 * lazily and call methods that resolve services from the Container at call time. The actions popup
 * sends its choice back through MessagingCenter to DoAction, which runs those same commands. Paces
 * and the map view model are built once and cached, while each chart is rebuilt on every read.
 */
using Microcharts;
using Newtonsoft.Json;
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Extensions;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using TrackerApp.Core;
using Container = TrackerApp.Core.Container;
using TrackerApp.Interfaces;
using TrackerApp.Models;
using TrackerApp.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TrackerApp.ViewModels
{
    /// <summary>
    /// Items compare by StartTime, so sorting a list of them orders it from the earliest start to
    /// the latest.
    /// </summary>
    public class WorkoutItemViewModel : BaseViewModel, IComparable
    {
        /// <summary>
        /// Every figure, chart and action below reads this workout; the view model keeps no copy of
        /// its points.
        /// </summary>
        readonly IWorkout workout;

        private Command uploadCommand;
        private Command shareCommand;
        private Command exportCommand;
        private Command deleteCommand;
        private Command continueCommand;
        private Command showDetailsCommand;
        private Command backKeyPressCommand;
        private Command actionsCommand;
        /// <summary>
        /// Resolved by the Description setter, which the constructor runs. Export, Delete and
        /// BackKeyPress call it with null-conditional access, so they skip the call if it is still
        /// null.
        /// </summary>
        private IWorkoutService workoutService;
        private bool isBusy;
        private readonly ISettings settings;
        /// <summary>
        /// Dividing a kilometre value by this gives miles: 16.09 km / 1.609 = 10 mi. Speeds in km/h
        /// are divided the same way to give mph.
        /// </summary>
        private const float KilometersToMiles = 1.609f;
        /// <summary>
        /// Dividing metres by this gives feet: 100 m / 0.3048006 ≈ 328 ft.
        /// </summary>
        private const float MetersToFeet = 0.3048006f;
        /// <summary>
        /// Cache for the Paces getter. It is filled on the first read and kept for the life of this
        /// item, so a later change of units does not rebuild it.
        /// </summary>
        private List<Tuple<TimeSpan, double>> paces;
        private string description;
        /// <summary>
        /// Built lazily from the workout's points by the MapViewModel property.
        /// </summary>
        private MapViewModel mapViewModel;

        public WorkoutItemViewModel(IWorkout workout, ISettings settings)
        {
            this.workout = workout;
            this.Points = new List<PointViewModel>();
            // Assigning through the property instead of the field runs the setter, which resolves
            // workoutService and calls SaveDescription on this item. The settings field is
            // assigned only after that call.
            this.Description = workout.Description;
            this.settings = settings;
        }

        /// <summary>
        /// Each command property creates its Command on first read and then returns the same
        /// instance. Where a Can* method is passed, Command.CanExecute asks it, and those checks
        /// all require the workout to have at least one point.
        /// </summary>
        public Command ExportCommand
        {
            get
            {
                if (exportCommand == null)
                {
                    exportCommand = new Command(Export, CanExport);
                }
                return exportCommand;
            }
        }

        public Command DeleteCommand
        {
            get
            {
                if (deleteCommand == null)
                {
                    // Delete returns a Task<bool>; the command discards the result, so only
                    // DoAction uses the confirmation outcome.
                    deleteCommand = new Command(o => Delete(o));
                }
                return deleteCommand;
            }
        }

        public Command UploadCommand
        {
            get
            {
                if (uploadCommand == null)
                {
                    uploadCommand = new Command(Upload, CanUpload);
                }
                return uploadCommand;
            }
        }

        public Command ShareCommand
        {
            get
            {
                if (shareCommand == null)
                {
                    shareCommand = new Command(Share, CanShare);
                }
                return shareCommand;
            }
        }

        public Command ContinueCommand
        {
            get
            {
                if (continueCommand == null)
                {
                    continueCommand = new Command(Continue);
                }
                return continueCommand;
            }
        }

        public Command ShowDetailsCommand
        {
            get
            {
                if (showDetailsCommand == null)
                {
                    showDetailsCommand = new Command(ShowWorkoutDetails, CanShowWorkoutDetails);
                }
                return showDetailsCommand;
            }
        }

        public Command BackKeyPressCommand
        {
            get
            {
                if (backKeyPressCommand == null)
                {
                    backKeyPressCommand = new Command(BackKeyPress, CanPressBackKey);
                }
                return backKeyPressCommand;
            }
        }

        public Command ActionsCommand
        {
            get
            {
                if (actionsCommand == null)
                {
                    actionsCommand = new Command(async (s) =>
                    {
                        // The handler is unsubscribed before subscribing, so opening the popup
                        // several times registers DoAction only once. Without this, one choice
                        // would run the action once per open.
                        // Only the popup opened here is listened to, so a choice in another item's
                        // popup does not reach this item.
                        var popup = new ActionsPopUp();
                        MessagingCenter.Unsubscribe<ActionsPopUp, string>(this, "Action");
                        MessagingCenter.Subscribe<ActionsPopUp, string>(this, "Action", this.DoAction, popup);

                        try
                        {
                            // Errors from resolving navigation or pushing the popup are swallowed,
                            // so the command does nothing visible if the popup cannot be shown.
                            var navigationService = Container.Resolve<INavigation>();
                            await navigationService.PushPopupAsync(popup);
                        }
                        catch { }
                    });
                }
                return actionsCommand;
            }
        }

        /// <summary>
        /// Runs when the popup sends its "Action" message. The subscription is removed first, so a
        /// choice is handled once per opening. Then the popup is closed before the chosen action
        /// runs, so dialogs opened by that action are not shown beneath it.
        /// </summary>
        async void DoAction(ActionsPopUp actionsPopUp, string action)
        {
            try
            {
                MessagingCenter.Unsubscribe<ActionsPopUp, string>(this, "Action");
                var navigationService = Container.Resolve<INavigation>();
                await navigationService.PopPopupAsync();
            }
            catch { }

            switch (action)
            {
                case "Upload":
                    // Upload and Share go through CanExecute, so a workout without points is
                    // ignored here just as it is by the bound buttons. Resume has no such check.
                    if (UploadCommand.CanExecute(this))
                    {
                        UploadCommand.Execute(this);
                    }
                    break;
                case "Resume":
                    ContinueCommand.Execute(this);
                    break;
                case "Delete":
                    // The details page closes only after the user confirmed the delete.
                    if (!await Delete(this))
                    {
                        break;
                    }

                    try
                    {
                        var navigationService = Container.Resolve<INavigation>();
                        // A modal is popped only when the navigation stack is not empty, and any
                        // failure is swallowed. The delete itself has already run by then.
                        if (navigationService.NavigationStack.Count > 0)
                        {
                            await navigationService.PopModalAsync();
                        }
                    }
                    catch { }
                    break;
                case "Share":
                    if (ShareCommand.CanExecute(this))
                    {
                        ShareCommand.Execute(this);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds a line chart of altitude along the track, with roughly eight entries labelled by
        /// distance. Points with zero altitude are left out of the series. The distance to the
        /// following point in the full list is still added, so gaps do not shorten the distance
        /// axis. Errors while building entries are swallowed and whatever entries were added so far
        /// are drawn.
        /// </summary>
        public Chart ElevationChart
        {
            get
            {

                List<ChartEntry> entries = new List<ChartEntry>();

                double distance = 0;
                double labelNumber = 1;

                try
                {
                    // With no non-zero altitude at all, the entry list stays empty and an empty
                    // chart is returned.
                    if (workout.Points.Where(p => p.Altitude != 0).Any())
                    {
                        // The distance is split into eighths to get about eight labelled entries.
                        // For example, 12 km gives labelSpacing = 1.5, with labels "1.5 km",
                        // "3.0 km" and so on. Labels come from labelSpacing * labelNumber, not
                        // from the distance actually covered.
                        double labelSpacing = this.Distance / 8;
                        foreach (var p in workout.Points.Where(p => p.Altitude != 0))
                        {
                            // Every point except the last adds the distance to the next point, in
                            // km or miles to match labelSpacing.
                            if (workout.Points.IndexOf(p) + 1 < workout.Points.Count)
                            {
                                var nextPoint = workout.Points[workout.Points.IndexOf(p) + 1];
                                Position position = new Position(p.Latitude, p.Longitude);
                                Position nextPosition = new Position(nextPoint.Latitude, nextPoint.Longitude);
                                distance += position.CalculateDistance(nextPosition, settings.UnitsInMetric ?
                                    GeolocatorUtils.DistanceUnits.Kilometers : GeolocatorUtils.DistanceUnits.Miles);
                                // Trace with labelSpacing 1.5: the running total reaches 1.52, so
                                // this point gets the label "1.5 km" and the total restarts at 0.
                                // The next time the total passes 1.5, the label is "3.0 km".
                                if (distance > labelSpacing)
                                {
                                    distance = 0;
                                    // In imperial mode the altitude is converted to feet and
                                    // truncated to an integer, for example 100 m is labelled "328
                                    // ft". The plotted value stays in metres.
                                    entries.Add(new ChartEntry((float)p.Altitude) { Label = ((labelSpacing * labelNumber).ToString("0.0") + (settings.UnitsInMetric ? " km" : " mi")), ValueLabel = settings.UnitsInMetric ? ((int)p.Altitude).ToString() + " m" : ((int)(p.Altitude / MetersToFeet)).ToString() + " ft", Color = SKColor.Parse("#266489") });
                                    labelNumber = labelNumber + 1;
                                }
                                else if (entries.Count == 0)
                                {
                                    // The first entry is labelled "0.0" as the start of the axis,
                                    // unless the first step alone already passed labelSpacing.
                                    entries.Add(new ChartEntry((float)p.Altitude) { Label = "0.0" + (settings.UnitsInMetric ? " km" : " mi"), ValueLabel = settings.UnitsInMetric ? ((int)p.Altitude).ToString() + " m" : (int)(p.Altitude / MetersToFeet) + " ft", Color = SKColor.Parse("#266489") });
                                }
                                else
                                {
                                    // Points between labels still plot their altitude but show no
                                    // text, so the line keeps its shape without crowding the axis.
                                    entries.Add(new ChartEntry((float)p.Altitude) { Label = string.Empty, ValueLabel = string.Empty, Color = SKColor.Parse("#266489") });
                                }
                            }
                            else
                            {
                                // The last point always gets the next multiple of labelSpacing as
                                // its label, however far it is from the previous labelled entry.
                                entries.Add(new ChartEntry((float)p.Altitude) { Label = ((labelSpacing * labelNumber).ToString("0.0") + (settings.UnitsInMetric ? " km" : " mi")), ValueLabel = settings.UnitsInMetric ? ((int)p.Altitude).ToString() + " m" : ((int)(p.Altitude / MetersToFeet)).ToString() + " ft", Color = SKColor.Parse("#266489") });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    /*ignore*/
                }

                // MinValue is taken over all points, including those with zero altitude that were
                // left out of the series.
                var chart = new LineChart()
                {
                    Entries = entries,
                    LineMode = LineMode.Straight,
                    MinValue = (float)workout.Points.Min(p => p.Altitude),
                    LabelTextSize = 24,
                    PointMode = PointMode.None
                };

                return chart;
            }
        }
        /// <summary>
        /// Builds a line chart of speed along the track, spacing its labels the same way as
        /// ElevationChart. Unlike that chart, it iterates every point, and zero or invalid speeds
        /// are handled point by point. It returns an empty chart when every speed is zero. Errors
        /// while building entries are swallowed.
        /// </summary>
        public Chart SpeedChart
        {
            get
            {
                List<ChartEntry> entries = new List<ChartEntry>();

                double distance = 0;
                double labelNumber = 1;

                try
                {
                    if (workout.Points.Where(p => !p.Speed.Equals(0)).Any())
                    {
                        // As in ElevationChart, distance accumulates what was covered since the
                        // last labelled entry.
                        double labelSpacing = this.Distance / 8;

                        foreach (var p in workout.Points)
                        {
                            if (workout.Points.IndexOf(p) + 1 < workout.Points.Count)
                            {
                                var nextPoint = workout.Points[workout.Points.IndexOf(p) + 1];
                                Position position = new Position(p.Latitude, p.Longitude);
                                Position nextPosition = new Position(nextPoint.Latitude, nextPoint.Longitude);
                                distance += position.CalculateDistance(nextPosition, settings.UnitsInMetric ?
                                    GeolocatorUtils.DistanceUnits.Kilometers : GeolocatorUtils.DistanceUnits.Miles);
                                if (distance > labelSpacing)
                                {
                                    // A labelled entry needs a real, positive speed. Otherwise the
                                    // running distance is not reset, so the next point with a
                                    // valid speed takes the label, still numbered from
                                    // labelNumber.
                                    if (!double.IsNaN(p.Speed) && p.Speed > 0)
                                    {
                                        distance = 0;
                                        // Speed is multiplied by 3600 / 1000: 2.5 m/s gives 9
                                        // km/h, and 9 / 1.609 ≈ 5.6 mph. The plotted value stays
                                        // in km/h in both modes; only ValueLabel is converted.
                                        entries.Add(new ChartEntry((float)Math.Round(p.Speed * 3600 / 1000, 2))
                                        {
                                            Label = ((labelSpacing * labelNumber).ToString("0.0") + (settings.UnitsInMetric ? " km" : " mi")),
                                            ValueLabel = (settings.UnitsInMetric ? Math.Round(p.Speed * 3600 / 1000, 2).ToString("0.0") + " km/h" : (Math.Round(p.Speed * 3600 / 1000, 2) / KilometersToMiles).ToString("0.0") + " mph"),
                                            Color = SKColor.Parse("#266489")
                                        });
                                        labelNumber = labelNumber + 1;
                                    }
                                }
                                else if (entries.Count == 0)
                                {
                                    // The first entry is added even when its speed is zero, so the
                                    // "0.0" label is placed at the start.
                                    entries.Add(new ChartEntry((float)Math.Round(p.Speed * 3600 / 1000, 2)) {
                                        Label = "0.0" + (settings.UnitsInMetric ? " km" : " mi"),
                                        ValueLabel = (settings.UnitsInMetric ? Math.Round(p.Speed * 3600 / 1000, 2).ToString("0.0") + " km/h" : (Math.Round(p.Speed * 3600 / 1000, 2) / KilometersToMiles).ToString("0.0") + " mph"),
                                        Color = SKColor.Parse("#266489")
                                    });
                                }
                                else if (p.Speed > 0)
                                {
                                    // Later unlabelled points with zero speed are dropped, so
                                    // stops do not pull the line down to zero.
                                    entries.Add(new ChartEntry((float)Math.Round(p.Speed * 3600 / 1000, 2)) { Label = string.Empty, ValueLabel = string.Empty, Color = SKColor.Parse("#266489") });
                                }
                            }
                            else
                            {
                                // The last point is always added with the next multiple of
                                // labelSpacing as its label, whatever its speed.
                                entries.Add(new ChartEntry((float)Math.Round(p.Speed * 3600 / 1000, 2))
                                {
                                    Label = ((labelSpacing * labelNumber).ToString("0.0") + (settings.UnitsInMetric ? " km" : " mi")),
                                    ValueLabel = (settings.UnitsInMetric ? Math.Round(p.Speed * 3600 / 1000, 2).ToString("0.0") + " km/h" : (Math.Round(p.Speed * 3600 / 1000, 2) / KilometersToMiles).ToString("0.0") + " mph"),
                                    Color = SKColor.Parse("#266489")
                                });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    /*ignore*/
                }

                // No MinValue is set here, so the chart's own default lower bound applies.
                var chart = new LineChart()
                {
                    Entries = entries,
                    LineMode = LineMode.Straight,
                    LabelTextSize = 24,
                    PointMode = PointMode.None
                };

                return chart;
            }
        }

        /// <summary>
        /// Splits the track into consecutive stretches of one km or one mile. Full splits are
        /// stored as (time taken, split number). A remaining partial stretch is stored as (time
        /// scaled to a full unit, its distance), so Item2 means something different for that last
        /// entry. Fewer than two points give an empty list.
        /// </summary>
        public List<Tuple<TimeSpan, double>> Paces
        {
            get
            {
                if (paces == null)
                {
                    double distance = 0;
                    TimeSpan time = new TimeSpan();
                    paces = new List<Tuple<TimeSpan, double>>();

                    int splitNumber = 1;

                    if (workout.Points.Count > 1)
                    {
                        foreach (var p in workout.Points)
                        {
                            if (workout.Points.IndexOf(p) + 1 < workout.Points.Count)
                            {
                                var nextPoint = workout.Points[workout.Points.IndexOf(p) + 1];
                                Position position = new Position(p.Latitude, p.Longitude);
                                Position nextPosition = new Position(nextPoint.Latitude, nextPoint.Longitude);
                                distance += position.CalculateDistance(nextPosition, settings.UnitsInMetric ?
                                    GeolocatorUtils.DistanceUnits.Kilometers : GeolocatorUtils.DistanceUnits.Miles);
                                // Time is taken from the timestamps of neighbouring points, so a
                                // pause between two points counts toward the split it falls in.
                                time = time.Add(nextPoint.DateTime.Subtract(p.DateTime));
                                // A split closes at the first point where the total passes 1 unit,
                                // so each full split covers slightly more than one unit. Its time
                                // is not scaled to exactly one.
                                if (distance > 1)
                                {
                                    paces.Add(new Tuple<TimeSpan, double>(time, splitNumber));
                                    distance = 0;
                                    time = TimeSpan.Zero;
                                    splitNumber++;
                                }
                            }
                        }
                        if (distance > 0)
                        {
                            // Trace: 0.4 km left over, covered in 120 s, gives 120 / 0.4 = 300 s,
                            // stored as (05:00, 0.4).
                            paces.Add(new Tuple<TimeSpan, double>(TimeSpan.FromSeconds(time.TotalSeconds / distance), distance));
                        }
                    }
                }

                return paces;
            }
        }

        public IWorkout Workout
        {
            get
            {
                return this.workout;
            }
        }

        public List<PointViewModel> Points { get; private set; }

        /// <summary>
        /// Every assignment is saved right away through workoutService, including the first one
        /// made by the constructor, and it also notifies HasDescription because that property
        /// depends on this value.
        /// </summary>
        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
                if (workoutService == null)
                {
                    this.workoutService = Container.Resolve<IWorkoutService>();
                }
                this.workoutService.SaveDescription(this);
                this.OnPropertyChanged("Description");
                this.OnPropertyChanged("HasDescription");
            }
        }

        public bool HasDescription
        {
            get
            {
                return !string.IsNullOrEmpty(description);
            }
        }

        public string MeasureSpeedDescription
        {
            get
            {
                return settings.UnitsInMetric ? " km/h" : " mph";
            }
        }

        public string MeasureMetersDescription
        {
            get
            {
                return settings.UnitsInMetric ? " m" : " ft";
            }
        }

        public string MeasureDistanceDescription
        {
            get
            {
                return settings.UnitsInMetric ? " km" : " mi";
            }
        }

        public string MeasurePaceDistanceDescription
        {
            get
            {
                return settings.UnitsInMetric ? " min/km" : " min/mi";
            }
        }

        /// <summary>
        /// Divides the workout distance by 1000 to get kilometres, then by 1.609 for miles: 16090
        /// gives 16.09 km or 10 mi. The charts' label spacing and the average pace both depend on
        /// this value.
        /// </summary>
        public double Distance
        {
            get
            {
                return settings.UnitsInMetric ? workout.Distance / 1000 : (workout.Distance / 1000) / KilometersToMiles;
            }
        }
        public double AverageSpeed
        {
            get
            {
                return settings.UnitsInMetric ? workout.AverageSpeed : workout.AverageSpeed / KilometersToMiles;
            }
        }

        public double MaximumSpeed
        {
            get
            {
                return settings.UnitsInMetric ? workout.MaxSpeed : workout.MaxSpeed / KilometersToMiles;
            }
        }

        public double MinElevation
        {
            get
            {
                return settings.UnitsInMetric ? workout.MinElevation : workout.MinElevation / MetersToFeet;
            }
        }

        public double MaxElevation
        {
            get
            {
                return settings.UnitsInMetric ? workout.MaxElevation : workout.MaxElevation / MetersToFeet;
            }
        }

        public string Duration
        {
            get
            {
                return this.workout.Duration.ToString();
            }
        }

        public string Calories
        {
            get
            {
                // A NaN calorie value shows as "0"; otherwise the value is rounded to a whole
                // number with the "0" format.
                return string.Format("{0}", double.IsNaN(this.workout.Calories) ? "0" : this.workout.Calories.ToString("0"));
            }
        }

        /// <summary>
        /// Pace per km or per mile from total duration over Distance. For example, 3600 s over 12
        /// km gives 300 s, shown as "05:00". Minutes come from TotalMinutes, so a pace above an
        /// hour shows as 60 or more. Zero distance gives "00:00" and avoids a division by zero.
        /// </summary>
        public string AveragePace
        {
            get
            {
                if (this.Distance > 0)
                {
                    return string.Format("{0:d2}:{1:d2}",
                        (int)TimeSpan.FromSeconds(workout.Duration.TotalSeconds / this.Distance).TotalMinutes,
                        TimeSpan.FromSeconds(workout.Duration.TotalSeconds / this.Distance).Seconds);
                }
                return "00:00";
            }
        }

        public string BestPace
        {
            get
            {
                // Takes the shortest Item1 over every split, including the scaled partial split,
                // and formats it the same way as AveragePace. With no splits it shows "00:00".
                return Paces.Count > 0 ? string.Format("{0:d2}:{1:d2}",
                    (int)Paces.Min(p => p.Item1).TotalMinutes,
                    Paces.Min(p => p.Item1).Seconds) : "00:00";
            }
        }

        public double TotalClimb
        {
            get
            {
                return settings.UnitsInMetric ? workout.TotalClimb : workout.TotalClimb / MetersToFeet;
            }
        }

        public double TotalDescend
        {
            get
            {
                return settings.UnitsInMetric ? workout.TotalDescend : workout.TotalDescend / MetersToFeet;
            }
        }

        public DateTime StartTime
        {
            get
            {
                return this.workout.StartTime;
            }
        }
        public DateTime StopTime
        {
            get
            {
                return this.workout.StopTime;
            }
        }
        public WorkoutType Type
        {
            get
            {
                return this.workout.Type;
            }
        }

        public WorkoutUploadStatus UploadStatus
        {
            get
            {
                return this.workout.UploadStatus;
            }
        }

        public string UploadText
        {
            get
            {
                // Any status other than Done, not only a failed one, shows as pending.
                return this.workout.UploadStatus != WorkoutUploadStatus.Done ? "PENDING UPLOAD" : "UPLOADED";
            }
        }

        public bool IsUploaded
        {
            get
            {
                return this.UploadStatus == WorkoutUploadStatus.Done;
            }
        }

        public string WorkoutTypeIcon
        {
            get
            {
                switch (this.Workout.Type)
                {
                    case WorkoutType.Walking:
                        return "activity_walking.png";
                    case WorkoutType.Hiking:
                        return "activity_hiking.png";
                    case WorkoutType.Cycling:
                        return "activity_cycling.png";
                    case WorkoutType.Running:
                        return "activity_running.png";
                    default:
                        // Workout types not listed here, including any added later, use the
                        // generic icon.
                        return "activity_other.png";
                }
            }
        }

        public MapViewModel MapViewModel
        {
            get
            {
                if (this.mapViewModel == null)
                {
                    // Created on first read and reused afterwards, so the map keeps the points it
                    // was given at that time.
                    this.mapViewModel = new MapViewModel(this.Workout.Points);
                }
                return this.mapViewModel;
            }
        }

        public bool IsBusy
        {
            get => isBusy;
            // Only this class sets it, and every change raises PropertyChanged for bindings.
            private set
            {
                isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        async void Share(object o)
        {
            // The text the workout service returns for this workout is handed to the platform
            // share sheet as plain text.
            string gpxContent = await Container.Resolve<IWorkoutService>().Share(this.workout);
            await Xamarin.Essentials.Share.RequestAsync(new ShareTextRequest { Text = gpxContent, Title = "Track My Trails Workout" });
        }

        /// <summary>
        /// Subscribes a one-off handler to the service's status event, then starts the upload. The
        /// handler removes itself on the first result other than NA. Only a success changes the
        /// stored status and tells the user; any other result ends silently.
        /// </summary>
        async void Upload(object o)
        {
            var service = Container.Resolve<IWorkoutService>();

            // The delegate is declared before the lambda is assigned so that the lambda can refer
            // to its own variable when unsubscribing.
            UploadStatus action = null;
            action += async (object sender, UploadResultType e) =>
            {
                // NA only says the upload is running; the outcome comes after it.
                if (e == UploadResultType.NA)
                {
                    return;
                }

                this.IsInitializing = false;
                service.UploadStatusChanged -= action;
                switch (e)
                {
                    case UploadResultType.UploadSuccess:
                        // The new status is saved before the change notifications are raised, so
                        // IsUploaded and UploadText read Done.
                        service.ChangeStatus(this.workout, Core.WorkoutUploadStatus.Done);
                        // Property notifications and the alert are marshalled to the UI thread,
                        // because the event may be raised from a background thread.
                        await Device.InvokeOnMainThreadAsync(async () =>
                        {
                            this.OnPropertyChanged("IsUploaded");
                            this.OnPropertyChanged("UploadText");
                            await Container.Resolve<IDialogMessage>().DisplayAlert("Success", "Upload has completed successfully.", false);
                        });
                        break;
                    default:
                        return;
                }
            };
            service.UploadStatusChanged += action;

            await service.Upload(this.workout);
        }

        /// <summary>
        /// Maps each upload result except NA to a message string and passes it to DisplayMessage.
        /// NA and unknown results show nothing.
        /// </summary>
        void workoutService_UploadStatusChanged(object sender, UploadResultType e)
        {
            switch (e)
            {
                case UploadResultType.InternetError:
                    DisplayMessage("strUploadConnectionError");
                    break;
                case UploadResultType.LoginError:
                    DisplayMessage("strUploadLoginError");
                    break;
                case UploadResultType.WorkoutError:
                    DisplayMessage("strUploadDataError");
                    break;
                case UploadResultType.UploadSuccess:
                    DisplayMessage("strUploadCompleted");
                    break;
                default:
                    return;
            }
        }

        void DisplayMessage(string message)
        {
            // Clears IsBusy and shows the alert on the UI thread, so it can be called from a
            // background callback.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.IsBusy = false;
                Application.Current.MainPage.DisplayAlert("Track My Trails", message, "OK");
            });
        }

        bool CanUpload(object o)
        {
            return workout.Points.Count > 0;
        }

        bool CanShare(object o)
        {
            return workout.Points.Count > 0;
        }

        void Export(object o)
        {
            this.IsBusy = true;

            // The file name carries the local time as yyyyMMddHHmmss, so exports made in different
            // seconds get different names.
            var name = string.Format("workout_{0}.gpx", DateTime.Now.ToString("yyyyMMddHHmmss"));
            workoutService?.Export(workout, name);

            this.IsBusy = false;

            // The completion alert is shown whether or not the export ran, because a null
            // workoutService skips the call without an error.
            Application.Current.MainPage.DisplayAlert("Track My Trails", "Export completed!", "OK");
        }

        void Continue(object o)
        {
            // Only one workout can be recorded at a time; resuming is refused while the shared GPS
            // service is running.
            if (Container.Resolve<WorkoutViewModel>().GpsService.IsRunning)
            {
                Application.Current.MainPage.DisplayAlert("Track My Trails", "You have a workout in progress! Please stop your running workout first.", "OK");
                return;
            }
            this.IsBusy = true;

            // The workout is loaded into the recording view model before StartCommand runs, so the
            // start page works with the loaded workout; the int cast passes the workout type as
            // the command parameter.
            Container.Resolve<WorkoutViewModel>().LoadWorkout(workout);
            Container.Resolve<StartViewModel>().StartCommand.Execute((int)workout.Type);

            this.IsBusy = false;

            Application.Current.MainPage.DisplayAlert("Track My Trails", "Load completed! Start loaded workout in order to resume it.", "OK");
        }

        bool CanExport(object o)
        {
            return workout.Points.Count > 0;
        }

        /// <summary>
        /// On Android a tap that also fired a context action is ignored, so a long press does not
        /// open the details page too. The list's loading flag is set during navigation and reset in
        /// finally, even if loading fails.
        /// </summary>
        async void ShowWorkoutDetails(object o)
        {
            if (Device.RuntimePlatform == Device.Android && App.IsContextActionTriggered)
            {
                return;
            }
            try
            {
                Container.Resolve<WorkoutListViewModel>().IsInitializingWorkouts = true;
                await this.LoadWorkout();
            }
            finally
            {
                Container.Resolve<WorkoutListViewModel>().IsInitializingWorkouts = false;
            }
        }

        private async Task LoadWorkout()
        {
            try
            {
                // Registers this item as the container's WorkoutItemViewModel before the details
                // page is created, so a Resolve of that type during and after page construction
                // gets this item.
                Container.RegisterInstance<WorkoutItemViewModel>(this);
                // The page is built and pushed on the UI thread inside a background task. Every
                // level swallows errors, so a failed navigation leaves the list as it was.
                await Task.Run(async () =>
                {
                    try
                    {
                        await Device.InvokeOnMainThreadAsync(async () =>
                        {
                            try
                            {
                                NavigationPage page = new NavigationPage(new WorkoutDetailsView());
                                await Application.Current.MainPage.Navigation.PushModalAsync(page, true);
                            }
                            catch { }
                        });
                    }
                    catch { }
                });
            }
            catch { }
        }

        bool CanShowWorkoutDetails(object o)
        {
            try
            {
                // Reading the points may throw; in that case the details command is disabled
                // instead of failing.
                return workout.Points.Count > 0;
            }
            catch { return false; }
        }

        void BackKeyPress(object o)
        {
            // Saves the current description again when the back key is pressed; nothing happens if
            // workoutService is null.
            workoutService?.SaveDescription(this);
        }

        bool CanPressBackKey(object o)
        {
            return true;
        }

        /// <summary>
        /// Returns whether the user confirmed, which DoAction uses to decide whether to close the
        /// details page. IsBusy is reset in finally even if the delete throws, but the exception
        /// still reaches the caller. True is returned after confirmation even when workoutService
        /// is null.
        /// </summary>
        async Task<bool> Delete(object o)
        {
            if (await Container.Resolve<IDialogMessage>().DisplayAlert("Delete workout", "Do you want to delete this workout?", true))
            {
                try
                {
                    IsBusy = true;
                    this.workoutService?.Delete(workout);
                }
                finally
                {
                    IsBusy = false;
                }
                return true;
            }
            return false;
        }

        void Load(object o)
        {

        }

        /// <summary>
        /// Orders items by StartTime, earliest first. Null or an object of another type throws
        /// ArgumentException instead of sorting first or last.
        /// </summary>
        public int CompareTo(object obj)
        {
            WorkoutItemViewModel other = obj as WorkoutItemViewModel;

            if (other == null)
            {
                throw new ArgumentException("Object is not WorkoutItemViewModel");
            }

            return StartTime.CompareTo(other.StartTime);
        }
    }
}
