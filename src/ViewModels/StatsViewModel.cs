/*
 * Builds the statistics screen's summary numbers and four charts from the workouts held by a
 * shared workout list view model, filtered by a chosen period. Init picks the workouts for the
 * current period into selectedWorkouts, builds a donut, a pie and two bar charts from them, and
 * then raises property-change notifications so bindings re-read every total and chart. Init runs
 * again whenever a workout is added or deleted, the settings change or SelectedIndex is set. A
 * single static popup is shared by all instances, and each constructor or command run re-points it
 * at the current instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microcharts;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Extensions;
using TrackerApp.Core;
using TrackerApp.Data;
using TrackerApp.Interfaces;
using TrackerApp.Models;
using TrackerApp.Views;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Microcharts.Forms;
using SkiaSharp;

namespace TrackerApp.ViewModels
{
    public class StatsViewModel : BaseViewModel
    {
        /// <summary>
        /// Used only to read UnitsInMetric for the unit suffixes on labels and descriptions, and to
        /// raise SettingsChanged, which triggers a rebuild.
        /// </summary>
        readonly IDialogMessage dialogMessage;
        readonly ISettings settings;
        /// <summary>
        /// Its EntityAdded and EntityDeleted events trigger a rebuild, but the workouts themselves
        /// are read from workoutListViewModel, not from this repository.
        /// </summary>
        readonly IRepository<Workout> workoutRepository;
        /// <summary>
        /// Resolved from the container and read on every Init; its Workouts collection is the only
        /// data source for the statistics.
        /// </summary>
        WorkoutListViewModel workoutListViewModel;
        /// <summary>
        /// Created lazily by SelectPeriodCommand and reused on every later read.
        /// </summary>
        Command selectPeriodCommand;
        /// <summary>
        /// Static, so one popup is shared by every instance of this class; whichever instance last
        /// called SetListener receives its selections.
        /// </summary>
        static StatsPopUp statsPopUp;

        /// <summary>
        /// Subscribes to change events and builds the charts once, so the view has data as soon as
        /// it binds.
        /// </summary>
        public StatsViewModel(ISettings settings, IDialogMessage dialogMessage, IRepository<Workout> workoutRepository)
        {
            this.dialogMessage = dialogMessage;
            this.settings = settings;
            this.workoutRepository = workoutRepository;
            this.workoutListViewModel = Container.Resolve<WorkoutListViewModel>();

            // On the first construction the popup is created; later constructions reuse it and
            // only resync its index, which at this point is the field's default of 0.
            if (statsPopUp == null)
            {
                statsPopUp = new StatsPopUp()
                {
                    SelectedIndex = SelectedIndex
                };
            }
            else
            {
                statsPopUp.SelectedIndex = SelectedIndex;
            }
            statsPopUp.SetListener(this);
            // Removing before adding keeps at most one subscription per handler on this instance,
            // since removing a handler that is not attached does nothing.
            workoutRepository.EntityAdded -= OnWorkoutAdded;
            workoutRepository.EntityAdded += OnWorkoutAdded;
            workoutRepository.EntityDeleted -= OnWorkoutDeleted;
            workoutRepository.EntityDeleted += OnWorkoutDeleted;
            settings.SettingsChanged -= Settings_SettingsChanged;
            settings.SettingsChanged += Settings_SettingsChanged;
            // Any exception from the first build is swallowed, leaving the charts and
            // selectedWorkouts as they were.
            try
            {
                Init();
            }
            catch { }
        }

        /// <summary>
        /// Unit settings feed every label, so a settings change triggers a full rebuild, queued on
        /// the main thread with exceptions discarded.
        /// </summary>
        void Settings_SettingsChanged(object sender, System.EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    Init();
                }
                catch { }
            });
        }

        /// <summary>
        /// A new workout can change every total, so the whole view is rebuilt on the main thread.
        /// </summary>
        void OnWorkoutAdded(object sender, EntityChangedEventArgs<Workout> e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    Init();
                }
                catch { }
            });
        }

        /// <summary>
        /// Same as the add handler: a deletion triggers a full rebuild on the main thread.
        /// </summary>
        void OnWorkoutDeleted(object sender, EntityChangedEventArgs<Workout> e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    Init();
                }
                catch { }
            });
        }

        /// <summary>
        /// Mirrors the cases in Init, including the fallback: any index outside 0 to 3 is described
        /// as all time, just as Init treats it.
        /// </summary>
        public string FilterDescription => selectedIndex switch
        {
            0 => "All time",
            1 => "6 months",
            2 => "1 month",
            3 => "7 days",
            _ => "All time"
        };


        int selectedIndex;


        /// <summary>
        /// The period picked in the popup: 0 all time, 1 six months, 2 one month, 3 seven days.
        /// </summary>
        public int SelectedIndex
        {
            get => selectedIndex;
            // The value is not compared with the old one, so setting the same index still raises
            // both notifications and queues a rebuild.
            set
            {
                selectedIndex = value;
                OnPropertyChanged("SelectedIndex");
                // FilterDescription is computed from selectedIndex, so it has to be announced
                // along with the index.
                OnPropertyChanged("FilterDescription");
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        Init();
                    }
                    catch { }
                });
            }
        }

        /// <summary>
        /// The workouts for the current period; rebuilt by Init and read by every Total property.
        /// </summary>
        List<WorkoutItemViewModel> selectedWorkouts;

        /// <summary>
        /// Rebuilds selectedWorkouts and all four charts for the current period, then queues
        /// notifications for every bound property. It reads the totals through the properties
        /// below, so selectedWorkouts must be assigned first, as the switch does.
        /// </summary>
        public void Init()
        {
            switch (selectedIndex)
            {
                case 0: // All time
                    selectedWorkouts = workoutListViewModel.Workouts.ToList();
                    break;
                case 1: // 6 months
                    // A workout is kept while its start date plus the period is not earlier than
                    // now; the date part is used, so a workout started on day D is counted under
                    // the seven-day filter until exactly midnight at the start of day D plus
                    // seven.
                    selectedWorkouts = workoutListViewModel.Workouts.Where(w => w.StartTime.Date.AddMonths(6) >= DateTime.Now).ToList();
                    break;
                case 2: // 1 month
                    selectedWorkouts = workoutListViewModel.Workouts.Where(w => w.StartTime.Date.AddMonths(1) >= DateTime.Now).ToList();
                    break;
                case 3: // 7 days
                    selectedWorkouts = workoutListViewModel.Workouts.Where(w => w.StartTime.Date.AddDays(7) >= DateTime.Now).ToList();
                    break;
                default:
                    selectedWorkouts = workoutListViewModel.Workouts.ToList();
                    break;
            }

            // Workouts
            if (selectedWorkouts.Count == 0)
            {
                // With no workouts a single grey slice of value 1 keeps the donut drawn as a full
                // empty ring rather than a blank area.
                var entries = new[]
                  {
                  new ChartEntry(1)
                  {
                      Color = SKColor.Parse("#D5D7DF")
                  },

              };
                WorkoutsChart = new DonutChart() { Entries = entries, HoleRadius = 0.8f };
            }
            else
            {
                // One slice per workout type, sized by the count of workouts of that type, with
                // shades running from dark to light in the same type order as the other charts.
                var entries = new[]
                {
                  new ChartEntry(TotalWalk)
                  {
                      Color = SKColor.Parse("#0084CD")
                  },
                  new ChartEntry(TotalHike)
                  {
                      Color = SKColor.Parse("#25B0FC")
                  },
                  new ChartEntry(TotalRun)
                  {
                      Color = SKColor.Parse("#74CCFC")
                  },
                  new ChartEntry(TotalCycle)
                  {
                      Color = SKColor.Parse("#A7DFFE")
                  },
                  new ChartEntry(TotalOther)
                  {
                      Color = SKColor.Parse("#D1E9FC")
                  },
              };
                // The 0.8 hole radius turns the donut into a thin ring in both branches.
                WorkoutsChart = new DonutChart() { Entries = entries, HoleRadius = 0.8f };
            }



            // Distance

            var distanceEntries = new[]
                {
                  new ChartEntry((float)TotalWalkDistance)
                  {
                      Label = $"Walking",
                      ValueLabel = $"{TotalWalkDistance.ToString("0.000")} {(settings.UnitsInMetric ? $"km" : "mi")}",
                      Color = SKColor.Parse("#0084CD")
                  },
                  new ChartEntry((float)TotalHikeDistance)
                  {
                      Label = $"Hiking",
                       ValueLabel = $"{TotalHikeDistance.ToString("0.000")} {(settings.UnitsInMetric ? $"km" : "mi")}",
                      Color = SKColor.Parse("#25B0FC")
                  },
                  new ChartEntry((float)TotalRunDistance)
                  {
                      Label = $"Running",
                       ValueLabel = $"{TotalRunDistance.ToString("0.000")} {(settings.UnitsInMetric ? $"km" : "mi")}",
                      Color = SKColor.Parse("#74CCFC")
                  },
                  new ChartEntry((float)TotalCycleDistance)
                  {
                      Label = $"Cycling",
                       ValueLabel = $"{TotalCycleDistance.ToString("0.000")} {(settings.UnitsInMetric ? $"km" : "mi")}",
                      Color = SKColor.Parse("#A7DFFE")
                  },
                  new ChartEntry((float)TotalOtherDistance)
                  {
                      Label = $"Other",
                       ValueLabel = $"{TotalOtherDistance.ToString("0.000")} {(settings.UnitsInMetric ? $"km" : "mi")}",
                      Color = SKColor.Parse("#D1E9FC")
                  },
              };
            // The array always has five entries, so the count never reaches 7 and both label
            // orientations stay horizontal here.
            DistanceChart = new BarChart()
            {
                Entries = distanceEntries,
                LabelTextSize =  25,
                LabelOrientation = distanceEntries.Count() >= 7? Orientation.Vertical : Orientation.Horizontal,
                ValueLabelOrientation = distanceEntries.Count() >= 7 ? Orientation.Vertical : Orientation.Horizontal
            };

            // Duration
            var durationEntries = new[]
            {
                  new ChartEntry((float)TotalWalkDuration.TotalSeconds)
                  {
                      Label = $"Walking",
                      ValueLabel = $"{TotalWalkDuration.ToString()}",
                      Color = SKColor.Parse("#0084CD"),
                      ValueLabelColor = SKColor.Parse("#0084CD"),
                  },
                  new ChartEntry((float)TotalHikeDuration.TotalSeconds)
                  {
                      Label = $"Hiking",
                      ValueLabel = $"{TotalHikeDuration.ToString()}",
                      Color = SKColor.Parse("#25B0FC"),
                      ValueLabelColor = SKColor.Parse("#25B0FC"),
                  },
                  new ChartEntry((float)TotalRunDuration.TotalSeconds)
                  {
                      Label = $"Running",
                      ValueLabel = $"{TotalRunDuration.ToString()}",
                      Color = SKColor.Parse("#74CCFC"),
                      ValueLabelColor = SKColor.Parse("#74CCFC"),
                  },
                  new ChartEntry((float)TotalCycleDuration.TotalSeconds)
                  {
                      Label = $"Cycling",
                      ValueLabel = $"{TotalCycleDuration.ToString()}",
                      Color = SKColor.Parse("#A7DFFE"),
                      ValueLabelColor = SKColor.Parse("#A7DFFE"),
                  },
                  new ChartEntry((float)TotalOtherDuration.TotalSeconds)
                  {
                      Label = $"Other",
                      ValueLabel = $"{TotalOtherDuration.ToString()}",
                      Color = SKColor.Parse("#D1E9FC"),
                      ValueLabelColor = SKColor.Parse("#D1E9FC"),
                  },
              };

            // If every type has zero duration, for example when no workouts match, the pie is
            // replaced by one grey slice of value 1 so it still draws a full circle.
            if (durationEntries.Sum(d => d.Value) == 0.0f)
            {
                durationEntries = new[]
                {
                  new ChartEntry(1.0f)
                  {
                      Color = SKColor.Parse("#D5D7DF")
                  }
                };
            }

            // Slice values are seconds, while the labels show each TimeSpan in its default format,
            // such as 01:30:00 for ninety minutes.
            DurationChart = new PieChart()
            {
                Entries = durationEntries,
                LabelTextSize = 25,
                LabelMode = LabelMode.LeftAndRight,
            };

            // One bar per time bucket of the selected period, whose size depends on the case
            // below.
            List<ChartEntry> distancePeriodEntries = new List<ChartEntry>();

            switch (selectedIndex)
            {
                case 0: // All times
                    // All time buckets by year, sorted ascending, and labels each bar with the
                    // year.
                    foreach (var group in selectedWorkouts.GroupBy(w => w.StartTime.Year).OrderBy(w => w.Key))
                    {
                        distancePeriodEntries.Add(new ChartEntry((float)group.Sum(w => (w.Distance)))
                        { 
                            Label = $"{group.Key}", 
                            ValueLabel = $"{group.Sum(w => (w.Distance)).ToString("0.000")} {(settings.UnitsInMetric ? $"km" : "mi")}",
                            Color = SKColor.Parse("#0084CD")
                        });
                    }
                    break;
                case 1: // 6 months

                    // Buckets by year and month, labelled as two-digit month, a dot, then the
                    // year, so month 3 of year Y reads 03.Y; groups keep the order in which they
                    // first appear in selectedWorkouts.
                    foreach (var group in selectedWorkouts.GroupBy(w => new { w.StartTime.Year, w.StartTime.Month }))
                    {
                        distancePeriodEntries.Add(new ChartEntry((float)group.Sum(w => (w.Distance)))
                        {
                            Label = $"{group.Key.Month.ToString("00")}.{group.Key.Year.ToString()}",
                            ValueLabel = $"{group.Sum(w => (w.Distance)).ToString("0.000")} {(settings.UnitsInMetric ? $"km" : "mi")}",
                            Color = SKColor.Parse("#0084CD")
                        });
                    }
                    break;
                case 2: // 1 month
                    // Buckets by month and day, labelled day then month, so day 5 of month 9 reads
                    // 05.09.
                    foreach (var group in selectedWorkouts.GroupBy(w => new { w.StartTime.Month, w.StartTime.Day}))
                    {
                        distancePeriodEntries.Add(new ChartEntry((float)group.Sum(w => (w.Distance)))
                        {
                            Label = $"{group.Key.Day.ToString("00")}.{group.Key.Month.ToString("00")}",
                            ValueLabel = $"{group.Sum(w => (w.Distance)).ToString("0.000")} {(settings.UnitsInMetric ? $"km" : "mi")}",
                            Color = SKColor.Parse("#0084CD")
                        });
                    }
                    break;
                case 3: // 7 days

                    // The seven-day period uses the same day-level buckets and labels as the
                    // one-month case.
                    foreach (var group in selectedWorkouts.GroupBy(w => new { w.StartTime.Month, w.StartTime.Day}))
                    {
                        distancePeriodEntries.Add(new ChartEntry((float)group.Sum(w => (w.Distance)))
                        {
                            Label = $"{group.Key.Day.ToString("00")}.{group.Key.Month.ToString("00")}",
                            ValueLabel = $"{group.Sum(w => (w.Distance)).ToString("0.000")} {(settings.UnitsInMetric ? $"km" : "mi")}",
                            Color = SKColor.Parse("#0084CD")
                        });
                    }
                    break;
                default:
                    // Any other index falls back to the yearly buckets, matching the all-time
                    // filter chosen above.
                    foreach (var group in selectedWorkouts.GroupBy(w => w.StartTime.Year).OrderBy(w => w.Key))
                    {
                        distancePeriodEntries.Add(new ChartEntry((float)group.Sum(w => (w.Distance)))
                        {
                            Label = $"{group.Key}",
                            ValueLabel = $"{group.Sum(w => (w.Distance)).ToString("0.000")} {(settings.UnitsInMetric ? $"km" : "mi")}",
                            Color = SKColor.Parse("#0084CD")
                        });
                    }
                    break;
            }

            // With no buckets a single grey bar of value 1 with a blank label and a zero distance
            // text is shown, so the chart still has something to draw.
            if (distancePeriodEntries.Count == 0)
            {
                distancePeriodEntries = new List<ChartEntry>()
                {
                    new ChartEntry(1f)
                    {
                        Label = $" ",
                        Color = SKColor.Parse("#D5D7DF"),
                        ValueLabel = $"0.000{(settings.UnitsInMetric ? $" km" : " mi")}"
                    }
                };
            }
            
            // Vertical labels are used once there are seven or more bars, for example a week with
            // workouts on seven different days.
            DistancePeriodChart = new BarChart()
            {
                Entries = distancePeriodEntries,
                LabelTextSize = 25,
                LabelOrientation = distancePeriodEntries.Count() >= 7 ? Orientation.Vertical : Orientation.Horizontal,
                ValueLabelOrientation = distancePeriodEntries.Count() >= 7 ? Orientation.Vertical : Orientation.Horizontal
            };

            // The notifications are queued on the main thread, so bound views re-read the totals
            // and the newly assigned charts only after Init has finished building them.
            Device.BeginInvokeOnMainThread(() =>
            {
                OnPropertyChanged("TotalWorkouts");
                OnPropertyChanged("TotalWalk");
                OnPropertyChanged("TotalHike");
                OnPropertyChanged("TotalRun");
                OnPropertyChanged("TotalCycle");
                OnPropertyChanged("TotalOther");
                OnPropertyChanged("WorkoutsChart");
                OnPropertyChanged("DistanceChart");
                OnPropertyChanged("DurationChart");
                OnPropertyChanged("DistancePeriodChart");
                OnPropertyChanged("TotalDistance");
                OnPropertyChanged("TotalDuration");
                OnPropertyChanged("TotalAverageSpeed");
                OnPropertyChanged("TotalClimb");
                OnPropertyChanged("TotalDescent");
                OnPropertyChanged("TotalCalories");
                OnPropertyChanged("MeasureMetersDescription");
                OnPropertyChanged("MeasureSpeedDescription");
                OnPropertyChanged("MeasureDistanceDescription");
            });
        }

        /// <summary>
        /// Unit suffixes start with a space so they can be appended directly after a number in the
        /// view.
        /// </summary>
        public string MeasureSpeedDescription => settings.UnitsInMetric ? $" km/h" : " mph";
        public string MeasureMetersDescription => settings.UnitsInMetric ? $" m" : " ft";
        public string MeasureDistanceDescription => settings.UnitsInMetric ? $" km" : " mi";

        /// <summary>
        /// Opens the shared period popup; the popup reports the choice back through the listener,
        /// presumably setting SelectedIndex and so triggering a rebuild.
        /// </summary>
        public Command SelectPeriodCommand
        {
            get
            {
                if (selectPeriodCommand == null)
                {
                    selectPeriodCommand = new Command(async () =>
                    {
                        // The shared popup is resynced to this instance's period and listener
                        // before showing, since another instance may have changed them.
                        statsPopUp.SelectedIndex = SelectedIndex;
                        statsPopUp.SetListener(this);
                        try
                        {
                            // A failed push is swallowed, so the command simply does nothing
                            // visible.
                            await Container.Resolve<INavigation>().PushPopupAsync(statsPopUp);
                        }
                        catch { }
                    });
                }

                return selectPeriodCommand;
            }
        }

        /// <summary>
        /// Plain properties that raise no change notification themselves; Init assigns them and
        /// then announces them in its batch of notifications.
        /// </summary>
        public Chart WorkoutsChart { get; set; }
        public Chart DistanceChart { get; set; }
        public Chart DurationChart { get; set; }
        public Chart DistancePeriodChart { get; set; }

        /// <summary>
        /// Each Total is recomputed on every read from selectedWorkouts, so it reflects the list
        /// built by the most recent Init.
        /// </summary>
        public int TotalWorkouts => selectedWorkouts.Count();
        public int TotalWalk => selectedWorkouts.Where(w => w.Type == WorkoutType.Walking).Count();
        public int TotalHike => selectedWorkouts.Where(w => w.Type == WorkoutType.Hiking).Count();
        public int TotalRun => selectedWorkouts.Where(w => w.Type == WorkoutType.Running).Count();
        public int TotalCycle => selectedWorkouts.Where(w => w.Type == WorkoutType.Cycling).Count();
        public int TotalOther => selectedWorkouts.Where(w => w.Type == WorkoutType.Other).Count();

        public double TotalDistance => selectedWorkouts.Sum(w => w.Distance);
        /// <summary>
        /// Seconds are summed as a double and converted back once, so 90 s plus 45 s gives a
        /// TimeSpan of 2 minutes 15 seconds.
        /// </summary>
        public TimeSpan TotalDuration => TimeSpan.FromSeconds(selectedWorkouts.Sum(w => w.Workout.Duration.TotalSeconds));
        /// <summary>
        /// A plain mean of each workout's average speed, not total distance over total time:
        /// workouts averaging 4 and 6 give 5 whatever their lengths, and an empty list gives 0
        /// because the divisor falls back to 1.
        /// </summary>
        public double TotalAverageSpeed => selectedWorkouts.Sum(w => w.AverageSpeed) / (selectedWorkouts.Count() == 0 ? 1 : selectedWorkouts.Count());
        public double TotalClimb => selectedWorkouts.Sum(w => w.TotalClimb);
        public double TotalDescent =>  selectedWorkouts.Sum(w => w.TotalDescend);
        /// <summary>
        /// The cast truncates the summed calories toward zero, so a total of 120.9 shows as 120.
        /// </summary>
        public int TotalCalories => (int)selectedWorkouts.Sum(w => w.Workout.Calories);

        /// <summary>
        /// Distance per workout type, feeding the bar heights and value labels of the distance
        /// chart.
        /// </summary>
        public double TotalWalkDistance => selectedWorkouts.Where(w => w.Type == WorkoutType.Walking).Sum(w => w.Distance);
        public double TotalHikeDistance => selectedWorkouts.Where(w => w.Type == WorkoutType.Hiking).Sum(w => w.Distance);
        public double TotalRunDistance => selectedWorkouts.Where(w => w.Type == WorkoutType.Running).Sum(w => w.Distance);
        public double TotalCycleDistance => selectedWorkouts.Where(w => w.Type == WorkoutType.Cycling).Sum(w => w.Distance);
        public double TotalOtherDistance => selectedWorkouts.Where(w => w.Type == WorkoutType.Other).Sum(w => w.Distance);

        /// <summary>
        /// Duration per workout type, summed in seconds like TotalDuration and used for the pie
        /// slices and their labels.
        /// </summary>
        public TimeSpan TotalWalkDuration => TimeSpan.FromSeconds(selectedWorkouts.Where(w => w.Type == WorkoutType.Walking).Sum(w => w.Workout.Duration.TotalSeconds));
        public TimeSpan TotalHikeDuration => TimeSpan.FromSeconds(selectedWorkouts.Where(w => w.Type == WorkoutType.Hiking).Sum(w => w.Workout.Duration.TotalSeconds));
        public TimeSpan TotalRunDuration =>  TimeSpan.FromSeconds(selectedWorkouts.Where(w => w.Type == WorkoutType.Running).Sum(w => w.Workout.Duration.TotalSeconds));
        public TimeSpan TotalCycleDuration =>  TimeSpan.FromSeconds(selectedWorkouts.Where(w => w.Type == WorkoutType.Cycling).Sum(w => w.Workout.Duration.TotalSeconds));
        public TimeSpan TotalOtherDuration => TimeSpan.FromSeconds(selectedWorkouts.Where(w => w.Type == WorkoutType.Other).Sum(w => w.Workout.Duration.TotalSeconds));
    }
}
