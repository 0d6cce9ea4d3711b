using System;

namespace TrackerApp.Interfaces
{
    public interface IPoint
    {
        /// <summary>
        /// Location latitude
        /// </summary>
        double Latitude { get; set; }

        /// <summary>
        /// Location longitude
        /// </summary>
        double Longitude { get; set; }

        /// <summary>
        /// Location altitude
        /// </summary>
        double Altitude { get; set; }

        /// <summary>
        /// Time
        /// </summary>
        DateTime DateTime { get; set; }

        /// <summary>
        /// Speed as reported by the fix.
        /// </summary>
        double Speed { get; set; }

        /// <summary>
        /// Associated workout
        /// </summary>
        IWorkout Workout { get; set; }
    }
}
