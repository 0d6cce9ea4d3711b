/*
 * Holds setting key strings, each equal to its own identifier through nameof, so renaming a
 * constant also changes the key text it yields.
 */
namespace TrackerApp.Core
{
    public static class SettingTypes
    {
        /// <summary>
        /// Most keys equal an ISettings property name; Exception and CurrentWorkout are the two
        /// that do not.
        /// </summary>
        public const string AutoPause = nameof(AutoPause);
        public const string PowerSaveMode = nameof(PowerSaveMode);
        public const string MovementThreshold = nameof(MovementThreshold);
        public const string AccuracyThreshold = nameof(AccuracyThreshold);

        public const string Username = nameof(Username);
        public const string Password = nameof(Password);
        public const string FirstName = nameof(FirstName);
        public const string LastName = nameof(LastName);
        public const string Weight = nameof(Weight);
        public const string Version = nameof(Version);
        public const string Exception = nameof(Exception);
        public const string WorkoutType = nameof(WorkoutType);

        public const string SoundNotification = nameof(SoundNotification);
        public const string VoiceNotification = nameof(VoiceNotification);
        public const string IsAdFree = nameof(IsAdFree);
        public const string IsExpanded = nameof(IsExpanded);
        public const string UnitsInMetric = nameof(UnitsInMetric);
        public const string Token = nameof(Token);
        public const string PushId = nameof(PushId);
        public const string MapType = nameof(MapType);
        /// <summary>
        /// ISettings has no CurrentWorkout property; it exposes the background workout as Workout,
        /// alongside SerializeWorkout.
        /// </summary>
        public const string CurrentWorkout = nameof(CurrentWorkout);
        public const string MapAutoZoom = nameof(MapAutoZoom);

        public const string RunCount = nameof(RunCount);
        public const string IsRated = nameof(IsRated);
    }
}
