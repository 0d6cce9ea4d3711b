/*
 * Backs a start screen that launches a workout of a chosen type and shows one status line per
 * workout type. StartCommand parses the command parameter into a WorkoutType, prepares the
 * HomeView and its HomeViewModel from the shared Container, and pushes the view modally on the
 * main thread. Each status property computes its text on first read, from whether the
 * HomeViewModel is running a workout of that type or else from the WorkoutListViewModel's
 * workouts. Refresh empties the cached texts and raises notifications, so they are computed again
 * when next read.
 */
using System;
using System.Linq;
using TrackerApp.Core;
using Xamarin.Forms;

namespace TrackerApp.ViewModels
{
    public class StartViewModel : BaseViewModel
    {
        private Command startCommand;
        private string walkingStatus;
        private string hikingStatus;
        private string runningStatus;
        private string cyclingStatus;
        private string otherStatus;

        public StartViewModel()
        {
            // Registers HomeView in the shared Container so StartWorkout can resolve it later.
            Container.RegisterType<HomeView, HomeView>(false);
        }

        public Command StartCommand
        {
            get
            {
                if (this.startCommand == null)
                {
                    this.startCommand = new Command(Start);
                }

                return this.startCommand;
            }
        }

        /// <summary>
        /// Command handler, so async void: exceptions from StartWorkout are discarded here and the
        /// finally always clears the busy flag.
        /// </summary>
        private async void Start(object param)
        {
            try
            {
                this.IsInitializing = true;
                await this.StartWorkout(param);
            }
            catch
            {
            }
            finally
            {
                this.IsInitializing = false;
            }
        }

        private async System.Threading.Tasks.Task StartWorkout(object param)
        {
            // The parameter is turned into a string, parsed as an int and cast. For example, "2"
            // becomes the WorkoutType with value 2. Non-numeric text throws, and Start discards
            // that exception.
            WorkoutType workoutType = (WorkoutType)int.Parse(param.ToString());

            var view = Container.Resolve<HomeView>();

            // The view's position is initialised before the view model is bound and given the
            // view's Map.
            await view.InitPosition();

            var viewModel = Container.Resolve<HomeViewModel>();
            viewModel.WorkoutType = workoutType;
            viewModel.WorkoutViewModel.Map = view.Map;
            view.BindingContext = viewModel;

            // The push runs on the main thread; any exception from it is discarded inside the
            // lambda.
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    // A view that already has a parent is detached before it is pushed again.
                    if (view.Parent != null)
                    {
                        view.Parent = null;
                    }

                    await Application.Current.MainPage.Navigation.PushModalAsync(view, true);
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// The text is computed on read whenever the field is null or empty. A value set through
        /// the setter is returned as is until it is emptied again.
        /// </summary>
        public string WalkingStatus
        {
            get
            {

                if (string.IsNullOrEmpty(this.walkingStatus))
                {
                    this.walkingStatus = this.GetWorkoutStatus(WorkoutType.Walking);
                }

                return this.walkingStatus;
            }
            set
            {
                this.walkingStatus = value;
                this.OnPropertyChanged(nameof(this.WalkingStatus));
            }
        }

        public string HikingStatus
        {
            get
            {

                if (string.IsNullOrEmpty(this.hikingStatus))
                {
                    this.hikingStatus = this.GetWorkoutStatus(WorkoutType.Hiking);
                }

                return this.hikingStatus;
            }
            set
            {
                this.hikingStatus = value;
                this.OnPropertyChanged(nameof(this.HikingStatus));
            }
        }

        public string RunningStatus
        {
            get
            {

                if (string.IsNullOrEmpty(this.runningStatus))
                {
                    this.runningStatus = this.GetWorkoutStatus(WorkoutType.Running);
                }

                return this.runningStatus;
            }
            set
            {
                this.runningStatus = value;
                this.OnPropertyChanged(nameof(this.RunningStatus));
            }
        }

        public string CyclingStatus
        {
            get
            {

                if (string.IsNullOrEmpty(this.cyclingStatus))
                {
                    this.cyclingStatus = this.GetWorkoutStatus(WorkoutType.Cycling);
                }

                return this.cyclingStatus;
            }
            set
            {
                this.cyclingStatus = value;
                this.OnPropertyChanged(nameof(this.CyclingStatus));
            }
        }

        public string OtherStatus
        {
            get
            {

                if (string.IsNullOrEmpty(this.otherStatus))
                {
                    this.otherStatus = this.GetWorkoutStatus(WorkoutType.Other);
                }

                return this.otherStatus;
            }
            set
            {
                this.otherStatus = value;
                this.OnPropertyChanged(nameof(this.OtherStatus));
            }
        }

        private string GetWorkoutStatus(WorkoutType workoutType)
        {
            // A running workout of the same type takes priority over the workout history.
            if (Container.Resolve<HomeViewModel>().IsRunning && Container.Resolve<HomeViewModel>().WorkoutType == workoutType)
            {
                return "Workout in progress ...";
            }

            // Takes the first matching workout in the list's own order; an empty list or no match
            // gives the "No workouts started" text.
            var workout = Container.Resolve<WorkoutListViewModel>().Workouts.FirstOrDefault(w => w.Type == workoutType);

            if (workout == null)
            {
                return "No workouts started";
            }

            // Format "MMM dd" uses the current culture. For example, a start on 5 March gives
            // "Last workout on Mar 05" in English.
            return $"Last workout on {workout.StartTime.ToString("MMM dd")}";
        }

        /// <summary>
        /// Fields are emptied directly rather than through the setters, and the notifications that
        /// follow make bindings read the getters, which then compute fresh text.
        /// </summary>
        public void Refresh()
        {
            this.walkingStatus = string.Empty;
            this.hikingStatus = string.Empty;
            this.cyclingStatus = string.Empty;
            this.runningStatus = string.Empty;
            this.otherStatus = string.Empty;
            this.OnPropertyChanged(nameof(this.WalkingStatus));
            this.OnPropertyChanged(nameof(this.HikingStatus));
            this.OnPropertyChanged(nameof(this.RunningStatus));
            this.OnPropertyChanged(nameof(this.CyclingStatus));
            this.OnPropertyChanged(nameof(this.OtherStatus));
        }
    }
}
