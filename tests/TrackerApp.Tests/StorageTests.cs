/*
 * Exercises storage directly: the generic repository saves a workout with its points in their own
 * table and deletes both, the database finds which downloaded tracks have no stored workout, and a
 * downloaded track is converted into a workout. The conversion test works in memory without a
 * TestApp.
 */
using System;
using System.Linq;
using TrackerApp.Core;
using TrackerApp.Data;
using TrackerApp.Models;
using Xunit;

namespace TrackerApp.Tests
{
    public class StorageTests
    {
        [Fact]
        public void PointsAreStoredReadAndDeletedWithTheirWorkout()
        {
            using var test = new TestApp();
            var database = new TrackerDatabase();
            var repository = new Repository<Workout>(database);
            var workout = new Workout { StartTime = DateTime.Now, Points = { new Point { Latitude = 47.1 }, new Point { Latitude = 47.2 } } };

            Assert.True(repository.Add(workout));
            // Adding the workout gives it an Id, and each stored point carries it as WorkoutId.
            Assert.Equal(new[] { 47.1, 47.2 }, database.Connection.Table<Point>().Where(p => p.WorkoutId == workout.Id).Select(p => p.Latitude));
            Assert.Equal(new[] { 47.1, 47.2 }, repository.GetAll().Single().Points.Select(p => p.Latitude));
            // The point repository reads both points on its own.
            Assert.Equal(2, new Repository<Point>(database).GetAll().Count);

            Assert.True(repository.Delete(workout));
            // Deleting the workout removes its points too.
            Assert.Equal((0, 0), (database.Connection.Table<Workout>().Count(), database.Connection.Table<Point>().Count()));
        }

        [Fact]
        public void MissingWorkoutsAreTheTracksNotStoredYet()
        {
            using var test = new TestApp();
            var database = new TrackerDatabase();
            var start = new DateTime(2024, 5, 1, 8, 30, 0);
            database.Connection.Insert(new Workout { StartTime = start });
            // This track's date is the stored start time in UTC round-trip form, so it matches;
            // track 2 has no stored workout.
            var stored = new TrackViewModel { Id = 1, UtcDate = start.ToUniversalTime().ToString("o"), TrackType = "Running" };
            var missing = new TrackViewModel { Id = 2, UtcDate = "2024-05-02T06:30:00.0000000Z", TrackType = "Running" };

            Assert.Equal(new[] { 2 }, database.FindMissingWorkouts(new[] { stored, missing }).Select(t => t.Id));
            database.Connection.Insert(missing.ToModel());
            // Once track 2 is stored through ToModel, none is missing.
            Assert.Empty(database.FindMissingWorkouts(new[] { stored, missing }));
        }

        [Fact]
        public void DownloadedTrackBecomesAWorkoutInStoredUnits()
        {
            var track = new TrackViewModel
            {
                UtcDate = "2024-05-01T06:30:00Z",
                Distance = 2.5m,
                TotalTime = TimeSpan.FromMinutes(20),
                AverageSpeed = 7.5m,
                TotalClimb = 30,
                TotalDescent = 25,
                TrackType = "Hiking",
                Points = new[] { 400m, 430m }.Select(e => new PointViewModel { Latitude = 47, Longitude = 8, Elevation = e, TimeUtc = "2024-05-01T06:30:00Z" })
            };

            var workout = track.ToModel();

            Assert.Equal((DateTime.Parse(track.UtcDate).AddMinutes(20), TimeSpan.FromMinutes(20)), (workout.StopTime, workout.Duration));
            // 2.5 becomes 2500.0, so distance is stored in meters; the stop time is the start plus
            // TotalTime.
            Assert.Equal((2500.0, 7.5, 30.0, 25.0), (workout.Distance, workout.AverageSpeed, workout.TotalClimb, workout.TotalDescend));
            // Minimum and maximum elevation, 400 and 430, come from the points.
            Assert.Equal((400.0, 430.0, 2, WorkoutType.Hiking), (workout.MinElevation, workout.MaxElevation, workout.Points.Count, workout.Type));
        }
    }
}
