#define UNIVIEW
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;
using TrackerApp.Core;
using TrackerApp.Interfaces;
using TrackerApp.Models;
using TrackerApp.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TrackerApp.ViewModels
{
    public class HomeViewModel: BaseViewModel
    {
        int selectedPivotIndex = 0;
        string icon;

        WorkoutViewModel workoutViewModel;
        WorkoutType workoutType;

        Command startWorkoutCommand;
        Command pauseWorkoutCommand;
        Command stopWorkoutCommand;
        Command resetWorkoutCommand;
        Command exportWorkoutCommand;
        Command selectWorkoutTypeCommand;
        Command uploadWorkoutCommand;
        Command shareWorkoutCommand;
        Command liveMapCommand;

        readonly IDialogMessage dialogMessage;
        readonly ISettings settings;

        const float KilometersToMiles = 1.609f;
        const float MetersToFeet = 0.3048006f;

        bool isPaused = false;

        public HomeViewModel(WorkoutViewModel workoutViewModel, ISettings settings, IDialogMessage dialogMessage)
        {
            this.dialogMessage = dialogMessage;
            this.settings = settings;
            
            this.workoutViewModel = workoutViewModel;
            this.workoutViewModel.WorkoutChanged += WorkoutViewModel_WorkoutChanged;
            this.workoutViewModel.GpsService.GpsChanged += GpsService_GpsChanged;

            this.WorkoutType = settings.WorkoutType;
            this.workoutViewModel.Type = this.WorkoutType;

            switch (this.WorkoutType)
            {
                case WorkoutType.Walking:
                    this.icon = "fas-walking";
                    break;
                case WorkoutType.Hiking:
                    this.icon = "fas-hiking";
                    this.workoutViewModel.Type = WorkoutType.Hiking;
                    break;
                case WorkoutType.Cycling:
                    this.icon = "fas-bicycle";
                    this.workoutViewModel.Type = WorkoutType.Cycling;
                    break;
                case WorkoutType.Running:
                    this.icon = "fas-running";
                    this.workoutViewModel.Type = WorkoutType.Running;
                    break;
                default:
                    this.icon = "fas-child";
                    this.workoutViewModel.Type = WorkoutType.Other;
                    break;
            }
            
            settings.SettingsChanged -= Settings_SettingsChanged;
            settings.SettingsChanged += Settings_SettingsChanged;
        }
        void Settings_SettingsChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("Pace");
            OnPropertyChanged("AveragePace");
        }
        void GpsService_GpsChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("Pace");
            OnPropertyChanged("AveragePace");
        }

        public WorkoutViewModel WorkoutViewModel
        {
            get { return workoutViewModel; }
        }
        public string Icon
        {
            get { return this.icon; }
        }
        public string Status
        {
            get { return string.Format("{0}", workoutViewModel.GpsService.Status); }
        }
        public string Duration
        {
            get
            {
                return string.Format("{0:D2}:{1:D2}:{2:D2}",
                  workoutViewModel.Duration.Hours, workoutViewModel.Duration.Minutes, workoutViewModel.Duration.Seconds);
            }
        }
        public string Speed
        {
            get
            {
                if (settings.UnitsInMetric)
                    return string.Format("{0} km/h", (double.IsNaN(workoutViewModel.Speed) ? "0.00" : workoutViewModel.Speed.ToString("0.00")));
                else
                    return string.Format("{0} mph", (double.IsNaN(workoutViewModel.Speed) ? "0.00" : (workoutViewModel.Speed / KilometersToMiles).ToString("0.00")));
            }
        }
        public string SpeedOnly
        {
            get
            {
                if (settings.UnitsInMetric)
                    return string.Format("{0}", (double.IsNaN(workoutViewModel.Speed) ? "0.00" : workoutViewModel.Speed.ToString("0.00")));
                else
                    return string.Format("{0}", (double.IsNaN(workoutViewModel.Speed) ? "0.00" : (workoutViewModel.Speed / KilometersToMiles).ToString("0.00")));
            }
        }
        public string AverageSpeed
        {
            get
            {
                if (settings.UnitsInMetric)
                    return string.Format("{0} km/h", (double.IsNaN(workoutViewModel.AverageSpeed) ? "0.00" : workoutViewModel.AverageSpeed.ToString("0.00")));
                else
                    return string.Format("{0} mph", (double.IsNaN(workoutViewModel.AverageSpeed) ? "0.00" : (workoutViewModel.AverageSpeed / KilometersToMiles).ToString("0.00")));
            }
        }
        public string Calories
        {
            get { return string.Format("{0} cal", (double.IsNaN(workoutViewModel.Calories) ? "0" : workoutViewModel.Calories.ToString("0"))); }
        }
        public string CaloriesOnly
        {
            get { return string.Format("{0}", (double.IsNaN(workoutViewModel.Calories) ? "0" : workoutViewModel.Calories.ToString("0"))); }
        }
        public string MaximumSpeed
        {
            get
            {
                if (settings.UnitsInMetric)
                    return string.Format("{0} km/h", (double.IsNaN(workoutViewModel.MaximumSpeed) ? "0.00" : workoutViewModel.MaximumSpeed.ToString("0.00")));
                else
                    return string.Format("{0} mph", (double.IsNaN(workoutViewModel.MaximumSpeed) ? "0.00" : (workoutViewModel.MaximumSpeed / KilometersToMiles).ToString("0.00")));
            }
        }
        public string Elevation
        {
            get
            {
                if (settings.UnitsInMetric)
                    return string.Format("{0} m", (double.IsNaN(workoutViewModel.Elevation) ? "0" : workoutViewModel.Elevation.ToString("0")));
                else
                    return string.Format("{0} ft", (double.IsNaN(workoutViewModel.Elevation) ? "0" : (workoutViewModel.Elevation / MetersToFeet).ToString("0")));
            }
        }
        public string ElevationOnly
        {
            get
            {
                if (settings.UnitsInMetric)
                    return string.Format("{0}", (double.IsNaN(workoutViewModel.Elevation) ? "0" : workoutViewModel.Elevation.ToString("0")));
                else
                    return string.Format("{0}", (double.IsNaN(workoutViewModel.Elevation) ? "0" : (workoutViewModel.Elevation / MetersToFeet).ToString("0")));
            }
        }
        public string MinElevation
        {
            get
            {
                if (settings.UnitsInMetric)
                    return string.Format("{0} m", (double.IsNaN(workoutViewModel.MinElevation) ? "0" : workoutViewModel.MinElevation.ToString("0")));
                else
                    return string.Format("{0} ft", (double.IsNaN(workoutViewModel.MinElevation) ? "0" : (workoutViewModel.MinElevation / MetersToFeet).ToString("0")));
            }
        }
        public string MaxElevation
        {
            get
            {
                if (settings.UnitsInMetric)
                    return string.Format("{0} m", (double.IsNaN(workoutViewModel.MaxElevation) ? "0" : workoutViewModel.MaxElevation.ToString("0")));
                else
                    return string.Format("{0} ft", (double.IsNaN(workoutViewModel.MaxElevation) ? "0" : (workoutViewModel.MaxElevation / MetersToFeet).ToString("0")));
            }
        }
        public string Distance
        {
            get
            {
                if (settings.UnitsInMetric)
                    return string.Format("{0} km", ((workoutViewModel.Distance / 1000).ToString("0.00")));
                else
                    return string.Format("{0} mi", (double.IsNaN(workoutViewModel.Distance) ? "0.00" : (workoutViewModel.Distance / 1000 / KilometersToMiles).ToString("0.00")));
            }
        }
        public string DistanceOnly
        {
            get
            {
                if (settings.UnitsInMetric)
                    return string.Format("{0}", ((workoutViewModel.Distance / 1000).ToString("0.00")));
                else
                    return string.Format("{0}", (double.IsNaN(workoutViewModel.Distance) ? "0.00" : (workoutViewModel.Distance / 1000 / KilometersToMiles).ToString("0.00")));
            }
        }
        public string AveragePace
        {
            get
            {
                if (settings.UnitsInMetric)
                {
                    return !(workoutViewModel.Distance > 0) ? "00:00 min/km" : String.Format("{0:d2}:{1:d2}",
                        (int)TimeSpan.FromSeconds(workoutViewModel.Duration.TotalSeconds / (workoutViewModel.Distance / 1000d)).TotalMinutes,
                        TimeSpan.FromSeconds(workoutViewModel.Duration.TotalSeconds / (workoutViewModel.Distance / 1000d)).Seconds) + " min/km";
                }
                else
                {
                    return !(workoutViewModel.Distance > 0) ? "00:00 min/mi" : String.Format("{0:d2}:{1:d2}",
                        (int)TimeSpan.FromSeconds(workoutViewModel.Duration.TotalSeconds / (workoutViewModel.Distance / 1000d / KilometersToMiles)).TotalMinutes,
                        TimeSpan.FromSeconds(workoutViewModel.Duration.TotalSeconds / (workoutViewModel.Distance / 1000d / KilometersToMiles)).Seconds) + " min/mi";
                }
            }
        }
        public string Pace
        {
            get
            {
                try
                {
                    if (settings.UnitsInMetric)
                        return !(workoutViewModel.LastDistance > 0) ? "00:00 min/km" : String.Format("{0:d2}:{1:d2}",
                        (int)TimeSpan.FromSeconds((workoutViewModel.Duration.Subtract(workoutViewModel.LastElapsedTime)).TotalSeconds / Math.Round(workoutViewModel.LastDistance, 3)).TotalMinutes,
                        TimeSpan.FromSeconds((workoutViewModel.Duration.Subtract(workoutViewModel.LastElapsedTime)).TotalSeconds / Math.Round(workoutViewModel.LastDistance, 3)).Seconds) + " min/km";
                    else
                        return !(workoutViewModel.LastDistance > 0) ? "00:00 min/mi" : String.Format("{0:d2}:{1:d2}",
                            (int)TimeSpan.FromSeconds((workoutViewModel.Duration.Subtract(workoutViewModel.LastElapsedTime)).TotalSeconds / Math.Round(workoutViewModel.LastDistance, 3)).TotalMinutes,
                            TimeSpan.FromSeconds((workoutViewModel.Duration.Subtract(workoutViewModel.LastElapsedTime)).TotalSeconds / Math.Round(workoutViewModel.LastDistance, 3)).Seconds) + " min/mi";
                }
                catch
                {
                    return "00:00 min/km";
                }
            }
        }
        public string Climbed
        {
            get
            {
                if (settings.UnitsInMetric)
                    return string.Format("{0} m", (double.IsNaN(workoutViewModel.Climbed) ? "0" : workoutViewModel.Climbed.ToString()));
                else
                    return string.Format("{0} ft", (double.IsNaN(workoutViewModel.Climbed) ? "0" : (workoutViewModel.Climbed / MetersToFeet).ToString("0")));
            }
        }
        public string Descended
        {
            get
            {
                if (settings.UnitsInMetric)
                    return string.Format("{0} m", (double.IsNaN(workoutViewModel.Descended) ? "0" : workoutViewModel.Descended.ToString()));
                else
                    return string.Format("{0} ft", (double.IsNaN(workoutViewModel.Descended) ? "0" : (workoutViewModel.Descended / MetersToFeet).ToString("0")));
            }
        }
        public string HorizontalAccuracy
        {
            get
            {
                if (settings.UnitsInMetric)
                    return string.Format("{0} m", (double.IsNaN(workoutViewModel.HorizontalAccuracy) ? "0" : workoutViewModel.HorizontalAccuracy.ToString("0")));
                else
                    return string.Format("{0} ft", (double.IsNaN(workoutViewModel.HorizontalAccuracy) ? "0" : (workoutViewModel.HorizontalAccuracy / MetersToFeet).ToString("0")));
            }
        }
        public string VerticalAccuracy
        {
            get
            {
                if (settings.UnitsInMetric)
                    return string.Format("{0} m", (double.IsNaN(workoutViewModel.VerticalAccuracy) ? "0" : workoutViewModel.VerticalAccuracy.ToString("0")));
                else
                    return string.Format("{0} ft", (double.IsNaN(workoutViewModel.VerticalAccuracy) ? "0" : (workoutViewModel.VerticalAccuracy / MetersToFeet).ToString("0")));
            }
        }

        public List<WorkoutType> WorkoutTypes
        {
            get { return new List<WorkoutType>() { WorkoutType.Running, WorkoutType.Cycling, WorkoutType.Walking, WorkoutType.Hiking, WorkoutType.Other }; }
        }
        public WorkoutType WorkoutType
        {
            get { return this.workoutType; }
            set
            {
                if (this.workoutType == value)
                    return;

                this.workoutType = value;
                this.workoutViewModel.Type = this.workoutType;
                this.settings.WorkoutType = this.workoutType;
                if (this.IsRunning) Container.Resolve<StartViewModel>().Refresh();

                OnPropertyChanged("WorkoutType");
                OnPropertyChanged("WorkoutTypeDesc");
            }
        }

        public bool IsExpanded
        {
            get { return settings.IsExpanded; }
            set { settings.IsExpanded = value; OnPropertyChanged("IsExpanded"); }
        }

        public bool IsWatch { get; set; }

        public string WorkoutTypeDesc
        {
            get
            {
                switch (workoutType)
                {
                    case WorkoutType.Walking:
                        return "Walking";
                    case WorkoutType.Hiking:
                        return "Hiking";
                    case WorkoutType.Cycling:
                        return "Cycling";
                    case WorkoutType.Running:
                        return "Running";
                    case WorkoutType.Other:
                        return "Other";
                    default:
                        return "Other";
                }
            }
        }

        public int SelectedPivotIndex
        {
            get { return selectedPivotIndex; }
            set
            {
                if (selectedPivotIndex == value)
                    return;

                selectedPivotIndex = value;
                OnPropertyChanged("SelectedPivotIndex");
            }
        }

        public string ButtonActionDescription
        {
            get
            {
                if (workoutViewModel.GpsService.IsRunning || isPaused) return "Stop";
                else return string.Format("Start workout");
            }
        }
        public string ButtonActionDescription2
        {
            get
            {
                if (workoutViewModel.GpsService.IsRunning || isPaused) return "Stop";
                else return string.Format("Start");
            }
        }
        public string PauseDescription
        {
            get
            {
                if (isPaused) return "Resume";
                else return "Pause";
            }
        }

        public bool IsRunning { get { return workoutViewModel.GpsService.IsRunning; } }
        public bool IsStopped { get { return !workoutViewModel.GpsService.IsRunning; } }

        public string PauseImage
        {
            get
            {
                if (isPaused) return "start_icon.png";
                else return "pause_icon.png";
            }
        }

        public Command StartWorkoutCommand
        {
            get
            {
                if (startWorkoutCommand == null)
                {
                    startWorkoutCommand = new Command(Start, CanStart);
                }
                return startWorkoutCommand;
            }
        }
        public Command PauseWorkoutCommand
        {
            get
            {
                if (pauseWorkoutCommand == null)
                {
                    pauseWorkoutCommand = new Command(Pause);
                }
                return pauseWorkoutCommand;
            }
        }
        public Command StopWorkoutCommand
        {
            get
            {
                if (stopWorkoutCommand == null)
                {
                    stopWorkoutCommand = new Command(Stop, CanStop);
                }
                return stopWorkoutCommand;
            }
        }
        public Command ExportWorkoutCommand
        {
            get
            {
                if (exportWorkoutCommand == null)
                {
                    exportWorkoutCommand = new Command(Export, CanExport);
                }
                return exportWorkoutCommand;
            }
        }
        public Command ResetWorkoutCommand
        {
            get
            {
                if (resetWorkoutCommand == null)
                {
                    resetWorkoutCommand = new Command(Reset, CanReset);
                }
                return resetWorkoutCommand;
            }
        }
        public Command UploadWorkoutCommand
        {
            get
            {
                if (uploadWorkoutCommand == null)
                {
                    uploadWorkoutCommand = new Command(Upload, CanUpload);
                }
                return uploadWorkoutCommand;
            }
        }
        public Command ShareWorkoutCommand
        {
            get
            {
                if (shareWorkoutCommand == null)
                {
                    shareWorkoutCommand = new Command(Share, CanShare);
                }
                return shareWorkoutCommand;
            }
        }
        public Command SelectWorkoutTypeCommand
        {
            get
            {
                if (selectWorkoutTypeCommand == null)
                {
                    selectWorkoutTypeCommand = new Command(SelectWorkoutType, CanSelectWorkoutType);
                }
                return selectWorkoutTypeCommand;
            }
        }
        public Command LiveMapCommand
        {
            get
            {
                if (liveMapCommand == null)
                {
                    liveMapCommand = new Command(LiveMap);
                }
                return liveMapCommand;
            }
        }

        async void LiveMap(object o)
        {
#if UNIVIEW
            if (!await workoutViewModel.GpsService.CheckPermissions(Plugin.Permissions.Abstractions.Permission.LocationAlways)) return;
            await Application.Current.MainPage.Navigation.PushModalAsync(new NavigationPage(new Views.MapView()));
#endif
        }

        async void Pause(object o)
        {
            if (!workoutViewModel.GpsService.IsRunning && !isPaused)
            {
                return;
            }

            if (!isPaused)
            {
                if (await dialogMessage.DisplayAlert(IsWatch ? " " : "Pause", "Do you want to pause your workout?", true))
                {
                    isPaused = true;
                    OnPropertyChanged("PauseDescription");
                    OnPropertyChanged("PauseImage");
                    try
                    { 
                        workoutViewModel.Stop();
                    } catch(Exception e)
                    {
                        Crashes.TrackError(e);

                        await dialogMessage.DisplayAlert("Location", "Please check that location permission is set to always allow for Track My Trails app.", false);
                    }
                    if (settings.VoiceNotification)
                    {
                        try
                        {
                            await TextToSpeech.SpeakAsync("Workout paused");
                        }
                        catch (Exception)
                        {
                            // Jump out
                        }
                    }
                }
            }
            else
            {
                if (await dialogMessage.DisplayAlert(IsWatch ? " " : "Resume", "Do you want to resume your workout?", true))
                {
                    isPaused = false;
                    OnPropertyChanged("PauseDescription");
                    OnPropertyChanged("PauseImage");
                    try
                    {
                        workoutViewModel.Resume();
                    }
                    catch
                    {

                    }
                    if (settings.VoiceNotification)
                    {
                        try
                        {
                            await TextToSpeech.SpeakAsync("Workout resumed");
                        }
                        catch (Exception)
                        {
                            // Jump out
                        }
                    }
                }
            }
        }
        /**
         * Start restored service from foregrounds service after re-enter.
         * 
         */
        public async void StartRestoredWorkout()
        {
            if (!workoutViewModel.GpsService.IsRunning && !isPaused) {
                workoutViewModel.Start();

                if (workoutViewModel.GpsService.IsRunning)
                {
                    if (Battery.EnergySaverStatus == EnergySaverStatus.On)
                        await dialogMessage.DisplayAlert(IsWatch ? " " : "Battery Saver Warning", "Your batter saver is on and background tracking is limited. Please turn off battery saver or keep your screen on and Track My Trails app in foreground or your tracking may be incomplete.", false);

                }
            }
            Container.Resolve<StartViewModel>().Refresh();
            RefreshCommands();
            OnPropertyChanged("ButtonActionDescription");
            OnPropertyChanged("ButtonActionDescription2");
            OnPropertyChanged("PauseDescription");
            OnPropertyChanged("PauseImage");
            OnPropertyChanged("Pace");
            OnPropertyChanged("AveragePace");
        }
        async void Start(object o)
        {
            if (!workoutViewModel.GpsService.IsRunning && !isPaused)
            {
                if (Device.RuntimePlatform == "Android")
                {
                    Container.Resolve<IForegroundService>().StartService();
                }

                if (IsWatch)
                {
                    if (await workoutViewModel.GpsService.CheckPermissions(Plugin.Permissions.Abstractions.Permission.LocationAlways))
                    {
                        workoutViewModel.Start();

                        if (settings.VoiceNotification)
                        {
                            try
                            {
                                TextToSpeech.SpeakAsync("Workout started");
                            }
                            catch
                            {
                                // Jump out
                            }
                        }
                    }
                }
                else
                {
                    workoutViewModel.Start();

                    if (workoutViewModel.GpsService.IsRunning && settings.VoiceNotification)
                    {
                        try
                        {
                            TextToSpeech.SpeakAsync("Workout started");
                        }
                        catch
                        {
                            // Jump out
                        }
                    }
                }
                if (workoutViewModel.GpsService.IsRunning)
                {
                    if (Battery.EnergySaverStatus == EnergySaverStatus.On) 
                        await dialogMessage.DisplayAlert(IsWatch ? " " : "Battery Saver Warning", "Your batter saver is on and background tracking is limited. Please turn off battery saver or keep your screen on and Track My Trails app in foreground or your tracking may be incomplete.", false);

                }
                Container.Resolve<StartViewModel>().Refresh();
            }
            else
            {
                if (await dialogMessage.DisplayAlert(IsWatch ? " " : "Save", "Do you want to stop and save this workout?", true))
                {
                    IsInitializing = true;
                    try
                    {
                        isPaused = false;
                        workoutViewModel.Stop();

                        await Container.Resolve<IWorkoutService>().Save(workoutViewModel);

                        var points = workoutViewModel.Points.Count;

                        settings.SerializeWorkout(new Workout());

                        workoutViewModel.Reset();

                        workoutViewModel.Map?.MapElements.Clear();

                        if (settings.VoiceNotification)
                        {
                            try
                            {
                                TextToSpeech.SpeakAsync("Workout stopped");
                            }
                            catch
                            {
                                // Jump out
                            }
                        }

                        if (points > 0)
                        {
                            if (workoutViewModel.Map != null)
                                Container.Resolve<WorkoutListViewModel>().Workouts[0].ShowDetailsCommand.Execute(null);

                            // Launch detail view
                            if (IsWatch)
                            {
                                Container.RegisterInstance<WorkoutItemViewModel>(Container.Resolve<WorkoutListViewModel>().Workouts[0]);
                                await Device.InvokeOnMainThreadAsync(async () => {
                                    try
                                    {
                                        var page = new NavigationPage(new WorkoutDetailsViewWatch());
                                        await Application.Current.MainPage.Navigation.PushModalAsync(page);
                                    }
                                    catch { }
                                });

                            }
                        }
                        else
                            dialogMessage.DisplayAlert(IsWatch ? " " : "Save Warning", "Your workout doesn't have any tracking points and is saved without details and statistics.", false);

                        if (Device.RuntimePlatform == "Android")
                        {
                            Container.Resolve<IForegroundService>().StopService();
                        }
                    } catch (Exception e)
                    {
                        Crashes.TrackError(e);

                        await dialogMessage.DisplayAlert(IsWatch ? " " : "Save", "Your workout couldn't be saved. Please try again.", false);
                    }
                    finally
                    {
                        IsInitializing = false;
                    }
                }
            }

            RefreshCommands();
            OnPropertyChanged("ButtonActionDescription");
            OnPropertyChanged("ButtonActionDescription2");
            OnPropertyChanged("PauseDescription");
            OnPropertyChanged("PauseImage");
            OnPropertyChanged("Pace");
            OnPropertyChanged("AveragePace");
        }
        bool CanStart(object o)
        {
            return true;
        }

        async void Stop(object o)
        {
            workoutViewModel.Stop();

            RefreshCommands();
            OnPropertyChanged("ButtonActionDescription");
            OnPropertyChanged("ButtonActionDescription2");
            OnPropertyChanged("Pace");
            OnPropertyChanged("AveragePace");

            if (await dialogMessage.DisplayAlert(IsWatch ? " " : "Save", "Do you want to save this workout?", true))
            {
                await Container.Resolve<IWorkoutService>().Save(workoutViewModel);
                settings.SerializeWorkout(new Workout()); // Empty
            }
        }
        bool CanStop(object o)
        {
            return workoutViewModel.GpsService.IsRunning;
        }
        
        void Export(object o)
        {
            string filename = string.Format("workout_{0}.gpx", DateTime.Now.ToString("yyyyMMddHHmmss"));
            Container.Resolve<IWorkoutService>().Export(workoutViewModel, filename);

            Application.Current.MainPage.DisplayAlert(IsWatch ? " " : "Track My Trails", "Export completed!", "OK");
        }
        bool CanExport(object o)
        {
            return !workoutViewModel.GpsService.IsRunning && workoutViewModel.IsExportable;
        }

        void Reset(object o)
        {
            workoutViewModel.Reset();
            settings.SerializeWorkout(new Workout());
            workoutViewModel.Map?.MapElements.Clear();
            RefreshCommands();
        }
        bool CanReset(object o)
        {
            return !workoutViewModel.GpsService.IsRunning && workoutViewModel.IsExportable;
        }

        async void Upload(object o)
        {
            await Container.Resolve<IWorkoutService>().Upload(workoutViewModel);
            RefreshCommands();

            await Application.Current.MainPage.DisplayAlert(IsWatch ? " " : "Track My Trails", "Upload completed!", "OK");
        }
        bool CanUpload(object o)
        {
            return !workoutViewModel.GpsService.IsRunning && workoutViewModel.IsExportable;
        }
        
        async void Share(object o)
        {
            string gpxContent = await Container.Resolve<IWorkoutService>().Share(workoutViewModel);
            await Xamarin.Essentials.Share.RequestAsync(new ShareTextRequest { Text = gpxContent, Title = "Track My Trails Workout" });
            RefreshCommands();

            await Application.Current.MainPage.DisplayAlert(IsWatch ? " " : "Track My Trails", "Share completed!", "OK");
        }
        bool CanShare(object o)
        {
            return !workoutViewModel.GpsService.IsRunning && workoutViewModel.IsExportable;
        }
        async void SelectWorkoutType(object o)
        {
            string result = await Application.Current.MainPage.DisplayActionSheet("Select workout type:", "Cancel", null, "Walking", "Hiking", "Running", "Cycling", "Other");

            switch (result)
            {
                case "Walking":
                    this.icon = "fas-walking";
                    this.workoutViewModel.Type = WorkoutType.Walking;
                    break;
                case "Hiking":
                    this.icon = "fas-hiking";
                    this.workoutViewModel.Type = WorkoutType.Hiking;
                    break;
                case "Cycling":
                    this.icon = "fas-bicycle";
                    this.workoutViewModel.Type = WorkoutType.Cycling;
                    break;
                case "Running":
                    this.icon = "fas-running";
                    this.workoutViewModel.Type = WorkoutType.Running;
                    break;
                case "Other":
                    this.icon = "fas-child";
                    this.workoutViewModel.Type = WorkoutType.Other;
                    break;
                default:
                    break;
            }
            WorkoutType = this.workoutViewModel.Type;
            OnPropertyChanged("Icon");
        }
        bool CanSelectWorkoutType(object o)
        {
            return true;
        }

        void RefreshCommands()
        {
            StartWorkoutCommand.ChangeCanExecute();
            StopWorkoutCommand.ChangeCanExecute();
            ResetWorkoutCommand.ChangeCanExecute();
            ExportWorkoutCommand.ChangeCanExecute();
            UploadWorkoutCommand.ChangeCanExecute();
            ShareWorkoutCommand.ChangeCanExecute();

            OnPropertyChanged("IsRunning");
            OnPropertyChanged("IsStopped");
        }

        void WorkoutViewModel_WorkoutChanged(object sender, EventArgs e)
        {
            StartWorkoutCommand.ChangeCanExecute();
            StopWorkoutCommand.ChangeCanExecute();

            OnPropertyChanged("Status");
            OnPropertyChanged("HorizontalAccuracy");
            OnPropertyChanged("VerticalAccuracy");
            OnPropertyChanged("Duration");
            OnPropertyChanged("Speed");
            OnPropertyChanged("SpeedOnly");
            OnPropertyChanged("AverageSpeed");
            OnPropertyChanged("MaximumSpeed");
            OnPropertyChanged("Elevation");
            OnPropertyChanged("ElevationOnly");
            OnPropertyChanged("MinElevation");
            OnPropertyChanged("MaxElevation");
            OnPropertyChanged("Distance");
            OnPropertyChanged("DistanceOnly");
            OnPropertyChanged("Climbed");
            OnPropertyChanged("Descended");
            OnPropertyChanged("Calories");
            OnPropertyChanged("CaloriesOnly");

            OnPropertyChanged("ButtonActionDescription");
            OnPropertyChanged("ButtonActionDescription2");
            var workoutView = sender as WorkoutViewModel;

            if (workoutView != null && workoutView.Type != this.WorkoutType)
            {
                this.WorkoutType = workoutView.Type;
            }
        }
    }
}
