/*
 * Keeps a newest-first list of workout item view models in step with the workout repository and
 * the units setting, for binding in a Xamarin.Forms page. The constructor loads and sorts all
 * workouts, then subscribes to repository add and delete events and to settings changes, and each
 * handler edits or rebuilds the list. The download command asks for confirmation and a purchase,
 * then hooks the service's status event before syncing, and that event toggles the busy flags and
 * unhooks itself when the download ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TrackerApp.Core;
using TrackerApp.Data;
using TrackerApp.Interfaces;
using TrackerApp.Models;
using Xamarin.Forms;

namespace TrackerApp.ViewModels
{
    public class WorkoutListViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the units setting the current item view models were built with, so SettingsChanged
        /// can tell whether a rebuild is needed.
        /// </summary>
        private bool measureMetric;
        private bool isInitializingWorkouts;
        private Command downloadWorkoutsCommand;
        private readonly IWorkoutService workoutService;
        private readonly IRepository<Workout> workoutRepository;
        private readonly ISettings settings;
        private readonly IDialogMessage dialogMessage;
        /// <summary>
        /// True from a download's start report until its end report, and while true the download
        /// command returns without prompting.
        /// </summary>
        private bool isProcessing = false;
        private ObservableCollection<WorkoutItemViewModel> workoutList;

        public WorkoutListViewModel(IRepository<Workout> workoutRepository, ISettings settings, IWorkoutService workoutService, IDialogMessage dialogMessage)
        {
            this.workoutRepository = workoutRepository;
            this.workoutService = workoutService;
            this.dialogMessage = dialogMessage;
            var orderedWorkouts = workoutRepository.GetAll().OrderByDescending(workout => workout.StartTime).Select(workout => new WorkoutItemViewModel(workout, settings)).ToList();
            Workouts = new ObservableCollection<WorkoutItemViewModel>(orderedWorkouts);
            // Removing before adding keeps this handler from being attached twice.
            this.workoutRepository.EntityAdded -= OnWorkoutAdded;
            this.workoutRepository.EntityAdded += OnWorkoutAdded;
            this.workoutRepository.EntityDeleted -= OnWorkoutDeleted;
            this.workoutRepository.EntityDeleted += OnWorkoutDeleted;
            this.measureMetric = settings.UnitsInMetric;
            this.settings = settings;
            this.settings.SettingsChanged -= SettingsChanged;
            this.settings.SettingsChanged += SettingsChanged;
        }

        public bool IsInitializingWorkouts
        {
            get => isInitializingWorkouts;
            set
            {
                isInitializingWorkouts = value;
                OnPropertyChanged(nameof(IsInitializingWorkouts));
            }
        }

        private void SettingsChanged(object sender, EventArgs e)
        {
            // Rebuilds when the units differ from those last built with, or when the app-wide flag
            // asks for it. For example, a list built in metric with the user switching to imperial
            // gives false != true, so every item is recreated with the new settings.
            if (settings.UnitsInMetric != measureMetric || App.IsTracksUpdatePending)
            {
                var orderedWorkouts = workoutRepository.GetAll().OrderByDescending(workout => workout.StartTime).Select(workout => new WorkoutItemViewModel(workout, settings)).ToList();
                // Assigning a new collection raises nothing through the private setter, which is
                // why both notifications are raised by hand next.
                Workouts = new ObservableCollection<WorkoutItemViewModel>(orderedWorkouts);
                OnPropertyChanged(nameof(Workouts));
                OnPropertyChanged(nameof(HasWorkouts));
                measureMetric = settings.UnitsInMetric;
                App.IsTracksUpdatePending = false;
            }
        }

        public ObservableCollection<WorkoutItemViewModel> Workouts
        {
            get => workoutList;
            private set => this.workoutList = value;
        }

        /// <summary>
        /// Computed on each read, so every change to the list must raise its notification
        /// explicitly.
        /// </summary>
        public bool HasWorkouts => this.workoutList.Count > 0;

        /// <summary>
        /// Created on first access and cached in the field afterwards.
        /// </summary>
        public Command DownloadWorkoutsCommand => downloadWorkoutsCommand ?? (downloadWorkoutsCommand = new Command(async () =>
        {
            if (isProcessing)
            {
                return;
            }

            bool answer = await dialogMessage.DisplayAlert("Download", "Are you sure you want to download all missing tracks from routesync.example?", true);
            if (!answer) { return; }
            // A failed or cancelled purchase ends the command before any status subscription is
            // made.
            var result = await PaymentService.MakePurchase("syncworkout", dialogMessage, false);
            if (result.Success == false)
            {
                return;
            }
            // Subscribed for each run and removed again by the handler when the service reports
            // the download has finished.
            workoutService.DownloadStatusChanged += WorkoutService_DownloadStatusChanged;
            await workoutService.SyncWorkouts();
        }));

        private void WorkoutService_DownloadStatusChanged(bool started)
        {
            if (started)
            {
                isProcessing = true;
                // The status report may come from a worker thread, so the bound property is set on
                // the main thread while isProcessing changes at once.
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsInitializingWorkouts = true;
                });
            }
            else
            {
                isProcessing = false;
                workoutService.DownloadStatusChanged -= WorkoutService_DownloadStatusChanged;
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsInitializingWorkouts = false;
                });
            }
        }

        private void OnWorkoutAdded(object sender, EntityChangedEventArgs<Workout> e)
        {
            try
            {
                // The workout just added goes first, where stop-and-save opens its details, even
                // when it is older than the ones already shown (such as a resumed one).
                this.Workouts.Insert(0, new WorkoutItemViewModel(e.ChangedEntity, this.settings));
                OnPropertyChanged(nameof(HasWorkouts));
                Container.Resolve<StartViewModel>().Refresh();
            }
            catch
            {
                // ignored
            }
        }

        private void OnWorkoutDeleted(object sender, EntityChangedEventArgs<Workout> e)
        {
            try
            {
                // Single throws when no item, or more than one, wraps the deleted entity; the
                // catch then leaves the list, HasWorkouts and the start screen untouched.
                this.Workouts.Remove(this.Workouts.Where(w => w.Workout == e.ChangedEntity).Single());
                OnPropertyChanged(nameof(HasWorkouts));
                Container.Resolve<StartViewModel>().Refresh();
            }
            catch
            {
                // ignored
            }
        }
    }
}
