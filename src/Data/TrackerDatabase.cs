using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;
using TrackerApp.Models;

namespace TrackerApp.Data
{
    /// <summary>
    /// Owns the app's one SQLite connection, to LocalApplicationData/TrackerApp/tracker.db3, with
    /// the Workout and Point tables. Users of the connection lock on it.
    /// </summary>
    public class TrackerDatabase
    {
        public TrackerDatabase()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "TrackerApp");
            Directory.CreateDirectory(folder);

            this.Connection = new SQLiteConnection(Path.Combine(folder, "tracker.db3"));
            this.Connection.CreateTable<Workout>();
            this.Connection.CreateTable<Point>();
        }

        public SQLiteConnection Connection { get; }

        /// <summary>
        /// The tracks with no stored workout. A track is stored when its UtcDate is the same instant
        /// as a workout's StartTime (read back from SQLite as unspecified, that is local, time).
        /// </summary>
        public IEnumerable<TrackViewModel> FindMissingWorkouts(IEnumerable<TrackViewModel> tracks)
        {
            HashSet<DateTime> stored;
            lock (this.Connection)
            {
                stored = new HashSet<DateTime>(this.Connection.Table<Workout>().ToList().Select(w => w.StartTime.ToUniversalTime()));
            }
            return tracks.Where(t => !stored.Contains(DateTime.Parse(t.UtcDate).ToUniversalTime())).ToList();
        }
    }
}
