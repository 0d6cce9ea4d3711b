using System;
using TrackerApp.Core;
using TrackerApp.Models;

namespace TrackerApp.Interfaces
{
    /// <summary>
    /// Application settngs
    /// </summary>
    public interface ISettings
    {
        /// <summary>
        /// Fires when a setting is changed
        /// </summary>
        event EventHandler SettingsChanged;

        /// <summary>
        /// Auto pause workout when device stopped
        /// </summary>
        bool AutoPause
        {
            get;
            set;
        }

        /// <summary>
        /// Should or not GPS provider use power save mode
        /// </summary>
        bool PowerSaveMode { get; set; }

        /// <summary>
        /// Should the app play sound notification
        /// </summary>
        bool SoundNotification { get; set; }

        /// <summary>
        /// Should the app play voice notifications after every to km
        /// </summary>
        bool VoiceNotification { get; set; }

        /// <summary>
        /// Indicates if user uses metrics
        /// </summary>
        bool UnitsInMetric { get; set; }

        /// <summary>
        /// Indicates whether the map will zoom automatically to fit the entire track
        /// </summary>
        bool MapAutoZoom { get; set; }

        /// <summary>
        /// Change the point on the point as (surce/current point) if the distance
        /// between this points about 'movementThreshold'.
        /// </summary>
        int MovementThreshold { get; set; }

        /// <summary>
        /// Caculate a distance between the current to the last point just if the location
        /// quality is below (better) then 'accuracyThreshold'
        /// </summary>
        int AccuracyThreshold { get; set; }

        /// <summary>
        /// Account login username
        /// </summary>
        string Username { get; set; }
        
        /// <summary>
        /// Account login password
        /// </summary>
        string Password { get; set; }

        /// <summary>
        /// Account first name
        /// </summary>
        string FirstName { get; set; }

        /// <summary>
        /// Account last name
        /// </summary>
        string LastName { get; set; }

        /// <summary>
        /// User weight
        /// </summary>
        float Weight { get; set; }

        /// <summary>
        /// Current workout type
        /// </summary>
        WorkoutType WorkoutType { get; set; }
        
        /// <summary>
        /// Account login access token
        /// </summary>
        string Token { get; set; }

        /// <summary>
        /// Did user payed for removing the ads
        /// </summary>
        bool IsAdFree { get; set; }

        /// <summary>
        /// Expanded workouts on History view
        /// </summary>
        bool IsExpanded { get; set; }
        
        /// <summary>
        /// OneSignal push id
        /// </summary>
        string PushId { get; set; }

        /// <summary>
        /// Map Type (Street/Satellite/Hybrid)
        /// </summary>
        string MapType { get; set; }

        /// <summary>
        /// Application version
        /// </summary>
        string Version { get; set; }

        /// <summary>
        /// Is the application rated in AppStore/PlayStore
        /// </summary>
        bool IsRated { get; set; }

        /// <summary>
        /// Application run counter
        /// </summary>
        int RunCount { get; set; }

        /// <summary>
        /// Not saved workouts in background
        /// </summary>
        Workout Workout { get; }

        /// <summary>
        /// Refresh application settings
        /// </summary>
        void RefreshSettings();
        /// <summary>
        /// Stores an unfinished workout so it can be read back through Workout.
        /// </summary>
        void SerializeWorkout(Workout workout);
    }
}
