using System.Collections.Generic;
using System.Linq;
using SQLite;
using TrackerApp.Core;
using TrackerApp.Data;
using TrackerApp.Models;

namespace TrackerApp.Helper
{
    /// <summary>
    /// Database access for the pages, over the app's one TrackerDatabase connection.
    /// </summary>
    public static class ConnectionHelper
    {
        /// <summary>
        /// Opens nothing new: the registered TrackerDatabase's connection.
        /// </summary>
        public static SQLiteConnection NewSqLiteConnection()
        {
            return Container.Resolve<TrackerDatabase>().Connection;
        }

        /// <summary>
        /// The stored points of the workout, in the order they were stored.
        /// </summary>
        public static List<Point> GetPointsForWorkout(this SQLiteConnection connection, int workoutId)
        {
            lock (connection)
            {
                return connection.Table<Point>().Where(p => p.WorkoutId == workoutId).OrderBy(p => p.Id).ToList();
            }
        }
    }
}
