using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using TrackerApp.Core;
using TrackerApp.Data;
using TrackerApp.Interfaces;

namespace TrackerApp.Models
{
    /// <summary>
    /// A stored workout: its totals and the 
    /// GPS points recorded during it
    /// </summary>
    public class Workout : IWorkout, IKeyTable
    {
        /// <summary>
        /// Creates a new empty instance of Workout. It must create no Point, since every
        /// Point starts attached to a new Workout of its own.
        /// </summary>
        public Workout()
        {
        }

        /// <summary>
        /// Unique identifier for this workout
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Workout description (user defined)
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Distance in meters
        /// </summary>
        public double Distance { get; set; }

        /// <summary>
        /// Average speed in km/h
        /// </summary>
        public double AverageSpeed { get; set; }

        /// <summary>
        /// Maximum speed in km/h
        /// </summary>
        public double MaxSpeed { get; set; }

        /// <summary>
        /// Minimum elevation in meters
        /// </summary>
        public double MinElevation { get; set; }

        /// <summary>
        /// Maximum elevation in meters
        /// </summary>
        public double MaxElevation { get; set; }

        /// <summary>
        /// Workout duration, stored as ticks
        /// </summary>
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Total climb in meters
        /// </summary>
        public double TotalClimb { get; set; }

        /// <summary>
        /// Total descend in meters
        /// </summary>
        public double TotalDescend { get; set; }

        /// <summary>
        /// Calories burned in kcal
        /// </summary>
        public double Calories { get; set; }

        /// <summary>
        /// Workout start time; read back from the 
        /// database with an unspecified (local) kind
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Workout stop time
        /// </summary>
        public DateTime StopTime { get; set; }

        /// <summary>
        /// Workout type, stored as its number
        /// </summary>
        public WorkoutType Type { get; set; }

        /// <summary>
        /// Upload status, stored as its number
        /// </summary>
        public WorkoutUploadStatus UploadStatus { get; set; }

        /// <summary>
        /// The points of this workout, stored in the Point table 
        /// (Point.WorkoutId); inserted, read and deleted with it
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Point> Points { get; set; } = new List<Point>();
    }
}
