/*
 * Moves workouts between the live WorkoutViewModel, the local repository, GPX files and the online
 * tracks service. Save copies a view model into a Workout marked Pending; Export formats GPX bytes
 * and writes them to isolated storage; Upload and Share map points into a TrackBindingModel.
 * Upload and SyncWorkouts check settings.Token first and, when it is empty, push the login page
 * and run the work only from its success callback. Uploads report through UploadStatusChanged, NA
 * first and then UploadSuccess or WorkoutError, while SyncWorkouts brackets its download with
 * DownloadStatusChanged true and false.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TrackerApp.Data;
using TrackerApp.Interfaces;
using TrackerApp.Models;
using TrackerApp.ViewModels;
using Xamarin.Forms;
using TrackerApp.Views;
using System.IO.IsolatedStorage;
using System.Text;
using System.Linq;
using Plugin.Geolocator.Abstractions;
using System;
using Point = TrackerApp.Models.Point;

namespace TrackerApp.Core
{
    public class WorkoutService : IWorkoutService
    {
        public event UploadStatus UploadStatusChanged;
        public event DownloadStatus DownloadStatusChanged;

        /// <summary>
        /// Used by Upload and Share; SyncWorkouts goes through onlineTracksService, a second
        /// constructor argument of the same interface.
        /// </summary>
        private readonly IOnlineTracksService tracksService;
        private readonly ISettings settings;
        private readonly INavigation navigation;
        private readonly IOnlineTracksService onlineTracksService;
        private readonly TrackerDatabase trackerDatabase;
        private readonly IDialogMessage dialogMessage;
        private IRepository<Workout> workoutRepository;
        private IRepository<Point> pointRepository;

        /// <summary>
        /// Holds the most recent helper created by SportyPalOldUpload.
        /// </summary>
        private SportypalHelper sportypalHelper;

        // Constructor
        public WorkoutService(IRepository<Workout> workoutRerpo,
                              IRepository<Point> pointRepo,
                              IOnlineTracksService tracksService,
                              ISettings settings,
                              INavigation navigation,
                              IOnlineTracksService onlineTracksService,
                              TrackerDatabase trackerDatabase,
                              IDialogMessage dialogMessage)
        {
            this.dialogMessage = dialogMessage;
            this.navigation = navigation;
            this.settings = settings;
            this.workoutRepository = workoutRerpo;
            this.pointRepository = pointRepo;
            this.tracksService = tracksService;
            this.onlineTracksService = onlineTracksService;
            this.trackerDatabase = trackerDatabase;
        }

        /// <summary>
        /// Writes the GPX bytes to fileName in the application's isolated store.
        /// </summary>
        public void Export(WorkoutViewModel workout, string fileName)
        {
            var storage = IsolatedStorageFile.GetUserStoreForApplication();
            var stream = storage.CreateFile(fileName); 
            // The whole GPX document is built in memory before any byte is written.
            var gpxData = GetGPXData(workout);

            stream.Write(gpxData, 0, gpxData.Length);
            stream.Close();
        }

        // Login into Online tracks
        public async Task ShowLoginView(Action loginClosed)
        {
            // The callback becomes the view model's OnLoginSucceeded, so it runs only if
            // LoginViewModel invokes it. The returned task completes once the modal is pushed, not
            // when login ends.
            var loginView = new LoginView();
            var MyViewModel = Container.Resolve<LoginViewModel>();
            MyViewModel.OnLoginSucceeded = loginClosed;
            loginView.BindingContext = MyViewModel;
            await navigation.PushModalAsync(loginView);
        }

        public async Task SyncWorkouts()
        {
            async Task syncWorkouts()
            {
                try
                {
                    // StartNew with an async lambda returns a Task of Task; Unwrap awaits the inner
                    // one, so exceptions thrown after the first await inside reach the catch below.
                    await Task.Factory.StartNew(async () =>
                    {
                        DownloadStatusChanged?.Invoke(true);
                        // The local function passes itself as the retry action, so a retry reruns
                        // the whole sync, starting again with DownloadStatusChanged(true).
                        var myWorkouts = await onlineTracksService.GetWorkouts(async () => await syncWorkouts());

                       // A null list means the request failed; the download ends there.
                       if (myWorkouts == null)
                       {
                            DownloadStatusChanged?.Invoke(false);
                            return;
                       }

                        // Only the entries returned here are fetched one by one with GetWorkout
                        // and added to the repository.
                        var missings = trackerDatabase.FindMissingWorkouts(myWorkouts);

                        // Sorting by parsed UtcDate adds older workouts first. A UtcDate that
                        // DateTime.Parse cannot read throws during enumeration, outside the
                        // per-item try, and ends in the outer catch.
                        foreach (var missingWorkout in missings.OrderBy(m => DateTime.Parse(m.UtcDate)))
                        {
                            // A failed fetch or insert shows an alert and the loop continues, so
                            // one bad workout does not stop the rest.
                            try
                            {
                                var model = await onlineTracksService.GetWorkout(missingWorkout.Id);

                                workoutRepository.Add(model.ToModel());
                            }
                            catch(Exception ex)
                            {
                                // Alerts are sent to the main thread because this body is started
                                // through Task.Factory.StartNew and may run off the UI thread.
                                await Device.InvokeOnMainThreadAsync(async () =>
                                {
                                    await dialogMessage.DisplayAlert("Error", $"Workout from {DateTime.Parse(missingWorkout.UtcDate)} couldn't be imported.", false);
                                });
                            }
                        }

                        // Shown after the loop even if some workouts failed to import.
                        await Device.InvokeOnMainThreadAsync(async () =>
                        {
                            await dialogMessage.DisplayAlert("Download", "Download complete", false);
                        });

                        DownloadStatusChanged?.Invoke(false);
                    }).Unwrap();
                }
                catch
                {
                    // Reached when something outside the per-workout try fails, such as
                    // GetWorkouts throwing. DownloadStatusChanged(false) is still raised, so the
                    // earlier true is followed by false here too.
                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        await dialogMessage.DisplayAlert("Error", "Something went wrong, please try again.", false);
                    });

                    DownloadStatusChanged?.Invoke(false);
                }
            }
            
            // Check if the user is logged in
            if(string.IsNullOrEmpty(settings.Token))
            {
                // With no token, the sync is deferred to the login success callback, and this
                // await ends once the login page is shown.
                await ShowLoginView(async () =>
                {
                    await syncWorkouts();
                });
            }
            else
            {
                await syncWorkouts();
            }
        }

        public async Task Upload(WorkoutViewModel workout)
        {
            // Reports NA before the request and UploadSuccess or WorkoutError after it. An
            // exception from tracksService.Upload skips the second report and propagates out of
            // the delegate.
            Func<Task> upload = async () =>
            {
                // Set status
                StatusChanged(this, UploadResultType.NA);

                // Upload
                var result = await tracksService.Upload(GetTrack(workout));

                // Upload result
                StatusChanged(this, result ? UploadResultType.UploadSuccess : UploadResultType.WorkoutError);

                return;
            };

            // Check if the user is logged in
            if (string.IsNullOrEmpty(settings.Token))
            {
                await ShowLoginView(async () =>
                {
                    await upload();
                });
            }
            else
            {
                await upload();
            }       
        }

        /// <summary>
        /// Coordinates and elevation are cast from double to decimal, which throws
        /// OverflowException for NaN or infinity. Times become UTC with whole seconds and a literal
        /// Z. Points is a lazy Select, evaluated only when the track is enumerated or serialized.
        /// </summary>
        private TrackBindingModel GetTrack(WorkoutViewModel workout)
        {
            return new TrackBindingModel()
            { 
                Description = workout.Description,
                TrackType = workout.Type.ToString(),
                StartTime = workout.Started,
                StopTime = workout.Stopped,
                Points = workout.Points.Select(p => new PointViewModel()
                {
                    Elevation = (decimal)p.Altitude,
                    Latitude = (decimal)p.Latitude,
                    Longitude = (decimal)p.Longitude,
                    TimeUtc = p.Timestamp.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ")
                })
            };
        }

        public Task<string> Share(WorkoutViewModel workout)
        {
            return ShareTrack(GetTrack(workout));
        }

        /// <summary>
        /// Builds the same fields as Upload(IWorkout), but times use the round-trip "o" format,
        /// which keeps fractional seconds, unlike the seconds-only pattern used for upload.
        /// </summary>
        public Task<string> Share(IWorkout workout)
        {
            return ShareTrack(new TrackBindingModel()
            {
                Description = workout.Description,
                TrackType = workout.Type.ToString(),
                StartTime = workout.StartTime,
                StopTime = workout.StopTime,
                Points = workout.Points.Select(p => new PointViewModel() { Latitude = (decimal)p.Latitude, Longitude = (decimal)p.Longitude, TimeUtc = p.DateTime.ToUniversalTime().ToString("o"), Elevation = (decimal)p.Altitude })
            });
        }

        /// <summary>
        /// Uses the stored account token when present; otherwise it gets one from SharingLogin, so
        /// sharing needs no login page.
        /// </summary>
        private async Task<string> ShareTrack(TrackBindingModel track)
        {
            var accessToken = string.Empty;

            // Get access token
            if (string.IsNullOrEmpty(settings.Token))
                accessToken = await tracksService.SharingLogin();
            else
                accessToken = settings.Token;

            // Upload
            var result = await tracksService.Share(track, accessToken);

            return result;
        }

        private void SportyPalOldUpload(WorkoutViewModel workout)
        {
            var gpxData = GetGPXData(workout);

            sportypalHelper = new SportypalHelper(Container.Resolve<ISettings>());
            sportypalHelper.SportypalHelperStatusChanged += StatusChanged;
            sportypalHelper.UploadWorkout(gpxData, workout.Type);
        }

        /// <summary>
        /// Save workout to database
        /// </summary>
        /// <param name="workout">Workout with Description type points and duration</param>
        public async Task Save(WorkoutViewModel workout)
        {
            // Duration is rebuilt from days, hours, minutes and seconds, dropping fractions, so
            // 1:02:03.750 is saved as 1:02:03. Every new record starts as Pending.
            var myWorkout = new Workout()
            {
                AverageSpeed = workout.AverageSpeed,
                Distance = workout.Distance,
                Duration = new TimeSpan(workout.Duration.Days, workout.Duration.Hours, workout.Duration.Minutes, workout.Duration.Seconds),
                MaxElevation = workout.MaxElevation,
                MaxSpeed = workout.MaximumSpeed,
                MinElevation = workout.MinElevation,
                StartTime = workout.Started,
                StopTime = workout.Stopped,
                TotalClimb = workout.Climbed,
                Calories = workout.Calories,
                TotalDescend = workout.Descended,
                UploadStatus = WorkoutUploadStatus.Pending,
                Type = workout.Type
            };

            // Timestamp.DateTime keeps the offset's clock time but drops the offset, so the stored
            // DateTime has Kind Unspecified.
            foreach (var item in workout.Points)            
                myWorkout.Points.Add(new Point()
                {
                    DateTime = item.Timestamp.DateTime,
                    Latitude = item.Latitude,
                    Longitude = item.Longitude,
                    Altitude = item.Altitude,
                    Speed = item.Speed
                });
            
            // The insert runs on a thread-pool thread; the bool that Add returns is not used.
            await Task.Run(() => 
            {
                return workoutRepository.Add(myWorkout);
            });
        }

        public void SaveDescription(WorkoutItemViewModel workout)
        {
            // Check if description is different else return
            var myWorkout = workout.Workout as Workout;
            // Skips the write when nothing changed. workout.Workout must be a Workout, because a
            // failed as-cast leaves null and reading Description then throws
            // NullReferenceException.
            if (workout.Description == myWorkout.Description)
                return;

            myWorkout.Description = workout.Description;
            workoutRepository.SaveChanges(myWorkout);
            return;
        }

        public void ChangeStatus(IWorkout workout, WorkoutUploadStatus status)
        {
            // Writes only on an actual change, so repeating the same status costs no database
            // write. An argument that is not a Workout reaches SaveChanges as null.
            if (workout.UploadStatus != status)
            {
                workout.UploadStatus = status;
                workoutRepository.SaveChanges(workout as Workout);
            }
        }

        public void Export(IWorkout workout, string fileName)
        {
            var storage = IsolatedStorageFile.GetUserStoreForApplication();
            var stream = storage.CreateFile(fileName); 
            var gpxData = GetGPXData(workout);

            stream.Write(gpxData, 0, gpxData.Length);
            stream.Close();
        }

        public async Task Upload(IWorkout workout)
        {
            // The track is built inside the delegate, so an upload deferred until after login
            // reads the workout's fields at that moment.
            Func<Task> upload = async () =>
            {
                // Fill the track
                var track = new TrackBindingModel()
                {
                    Description = workout.Description,
                    TrackType = workout.Type.ToString(),
                    StartTime = workout.StartTime,
                    StopTime = workout.StopTime,
                    Points = workout.Points.Select(p => new PointViewModel()
                    {
                        Elevation = (decimal)p.Altitude,
                        Latitude = (decimal)p.Latitude,
                        Longitude = (decimal)p.Longitude,
                        TimeUtc = p.DateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ")
                    })
                };

                // Set status
                StatusChanged(this, UploadResultType.NA);

                // Upload
                bool result = await tracksService.Upload(track);

                // Uplaod result
                StatusChanged(this, result ? UploadResultType.UploadSuccess : UploadResultType.WorkoutError);
            };

            // Check if the user is logged in
            if (string.IsNullOrEmpty(settings.Token))
            {
                await ShowLoginView(async () =>
                {
                    await upload();
                    return;
                });
            }
            else
            {
                await upload();
            }
        }

        public void SportyPalOldUpload(IWorkout workout)
        {
            var gpxData = GetGPXData(workout);

            // Each call makes a new helper and subscribes StatusChanged to it, so that helper's
            // status events reach UploadStatusChanged.
            sportypalHelper = new SportypalHelper(Container.Resolve<ISettings>());
            sportypalHelper.SportypalHelperStatusChanged += StatusChanged;
            sportypalHelper.UploadWorkout(gpxData, workout.Type);
        }

        public void Delete(IWorkout workout)
        {
            // An IWorkout that is not a Workout reaches Delete as null.
            workoutRepository.Delete(workout as Workout);
        }

        /// <summary>
        /// Builds a GPX 1.0 document as UTF-8 bytes by string formatting; name and desc are fixed
        /// text, not taken from the workout. Elevation is truncated by the int cast (12.9 becomes
        /// 12). Each comma in a point's text becomes a dot, so a culture with decimal commas still
        /// writes lat="47.5".
        /// </summary>
        private byte[] GetGPXData(WorkoutViewModel workout)
        {
            var data = new List<byte>();

            data.AddRange(UTF8Encoding.UTF8.GetBytes(
"<?xml version=\"1.0\" encoding=\"utf-8\"?><gpx version=\"1.0\" creator=\"TrackerApp\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://www.topografix.com/GPX/1/0\" xsi:schemaLocation=\"http://www.topografix.com/GPX/1/0 http://www.topografix.com/GPX/1/0/gpx.xsd\">\r\n<trk>\r\n<name>TrackerApp</name>\r\n<desc>The track description</desc>\r\n<trkseg>"));
            foreach (var item in workout.Points)
            {
                data.AddRange(UTF8Encoding.UTF8.GetBytes(string.Format("<trkpt lat=\"{0}\" lon=\"{1}\">\r\n<ele>{2}</ele>\r\n<time>{3}</time>\r\n</trkpt>", item.Latitude, item.Longitude, (int)item.Altitude, item.Timestamp.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ")).Replace(",", ".")));
            }
            data.AddRange(UTF8Encoding.UTF8.GetBytes("</trkseg>\r\n</trk>\r\n</gpx>"));

            return data.ToArray();
        }

        /// <summary>
        /// Produces the same document as the view model overload; only the source of each point's
        /// time differs.
        /// </summary>
        private byte[] GetGPXData(IWorkout workout)
        {
            var data = new List<byte>();

            data.AddRange(UTF8Encoding.UTF8.GetBytes(
"<?xml version=\"1.0\" encoding=\"utf-8\"?><gpx version=\"1.0\" creator=\"TrackerApp\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://www.topografix.com/GPX/1/0\" xsi:schemaLocation=\"http://www.topografix.com/GPX/1/0 http://www.topografix.com/GPX/1/0/gpx.xsd\">\r\n<trk>\r\n<name>TrackerApp</name>\r\n<desc>The track description</desc>\r\n<trkseg>"));
            foreach (var item in workout.Points)
            {
                // GPX times are UTC: the stored local DateTime is converted before the literal Z.
                data.AddRange(UTF8Encoding.UTF8.GetBytes(string.Format("<trkpt lat=\"{0}\" lon=\"{1}\">\r\n<ele>{2}</ele>\r\n<time>{3}</time>\r\n</trkpt>", item.Latitude, item.Longitude, (int)item.Altitude, item.DateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ")).Replace(",", ".")));
            }
            data.AddRange(UTF8Encoding.UTF8.GetBytes("</trkseg>\r\n</trk>\r\n</gpx>"));

            return data.ToArray();
        }

        /// <summary>
        /// Serves both the local upload reports and SportypalHelper events. The sender argument is
        /// ignored, and this service is always passed as sender instead.
        /// </summary>
        private void StatusChanged(object sender, UploadResultType e)
        {
            if (UploadStatusChanged != null)
                this.UploadStatusChanged(this, e);
        }
    }
}
