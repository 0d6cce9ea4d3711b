using System;
using System.Collections.Generic;
using TrackerApp.Core;
using TrackerApp.Models;

namespace TrackerApp.Interfaces
{
    public interface IWorkout
    {
        /// <summary>
        /// Workout description (user defined)
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Distance in meters
        /// </summary>
        double Distance { get; set; }

        /// <summary>
        /// Average speed in mps
        /// </summary>
        double AverageSpeed { get; set; }

        /// <summary>
        /// Maximum speed in in mps
        /// </summary>
        double MaxSpeed { get; set; }

        /// <summary>
        /// Minimum elevation in meters
        /// </summary>
        double MinElevation { get; set; }

        /// <summary>
        /// Maximum elevation in meters
        /// </summary>
        double MaxElevation { get; set; }

        /// <summary>
        /// Workout duration in seconds
        /// </summary>
        TimeSpan Duration { get; set; }

        /// <summary>
        /// Total climb in meters
        /// </summary>
        double TotalClimb { get; set; }

        /// <summary>
        /// Total descend in meters
        /// </summary>
        double TotalDescend { get; set; }

        /// <summary>
        /// Calories burned in kcal
        /// </summary>
        double Calories { get; set; }

        /// <summary>
        /// Workout start time in utc
        /// </summary>
        DateTime StartTime { get; set; }

        /// <summary>
        /// Workout stop time in utc
        /// </summary>
        DateTime StopTime { get; set; }

        /// <summary>
        /// Workout type (Walking/Running/Cycling/Hiking/Other)
        /// </summary>
        WorkoutType Type { get; set; }

        /// <summary>
        /// Upload status (Pending/Uploading/Done)
        /// </summary>
        WorkoutUploadStatus UploadStatus { get; set; }

        /// <summary>
        /// Points
        /// </summary>
        List<Point> Points { get; }
    }
}
