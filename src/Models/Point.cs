using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using TrackerApp.Data;

namespace TrackerApp.Models
{
    /// <summary>
    /// A Point is a GPS location with an 
    /// elevation, time and speed
    /// </summary>
    public class Point : IKeyTable
    {
        /// <summary>
        /// Creates a new empty instance of Point
        /// </summary>
        public Point()
        {
        }
        /// <summary>
        /// Unique identifier for this point
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        
        /* LATITUDE -
        ** From the the Text GPS Exchange Format specification:
        ** Available values: -90.0 to 90.0. All latitude values must include a decimal point.
        */
        /// <summary>
        /// GPS Latitude
        /// </summary>
        public double Latitude { get; set; }

        /* LONGITUDE -
        ** From the the Text GPS Exchange Format specification:
        ** Available values: -180.0 to 180.0. All longitude values must include a decimal point.
        */
        /// <summary>
        /// GPS Longitude
        /// </summary>
        public double Longitude { get; set; }
        
        /// <summary>
        /// GPS Elevation
        /// </summary>
        public double Altitude { get; set; }
        
        /// <summary>
        /// GPS time that the point was recorded
        /// </summary>
        public DateTime DateTime { get; set; }

        /// <summary>
        /// GPS speed
        /// </summary>
        public double Speed { get; set; }

        /// <summary>
        /// Id of the workout that this 
        /// point is a member of
        /// </summary>
        [ForeignKey(typeof(Workout))]
        public int? WorkoutId { get { return workoutId; } 
                                set { workoutId = value; }
                              }

        /// <summary>
        /// The Workout that this point is a member of
        /// </summary>
        [Ignore]
        public Workout Workout
        {
            // Keeps both sides of the relation in step. The point is removed from the previous
            // workout's list and added to the new one, and WorkoutId follows the new workout's Id.
            get => workout;
            set
            {
                var oldWorkout = workout;
                if (!ReferenceEquals(oldWorkout, value))
                {
                    if (oldWorkout != null)
                    {
                        // The field is cleared before the removal so that re-entry through the
                        // setter sees no old workout.
                        workout = null;
                        oldWorkout.Points.Remove(this);
                    }
                    workout = value;
                    if (value != null)
                    {
                        value.Points.Add(this);
                        this.workoutId= value.Id;
                    }
                    else
                    {
                        this.workoutId = null;
                    }
                }
            }
        }
        int? workoutId;
        /// <summary>
        /// Null until the point is given a workout, like WorkoutId.
        /// </summary>
        Workout workout;
    }
}
