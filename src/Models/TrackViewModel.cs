/*
 * Holds one track in the form the tracking service returns and turns it into a Workout with its
 * Points for local use. ToModel reads only the summary figures, UtcDate, TrackType, Calories,
 * Description and the point list, so Paces, Icon, Id, TotalTimeInSeconds and the metric labels
 * play no part in the conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TrackerApp.Core;

namespace TrackerApp.Models
{
    public class TrackViewModel
    {
        public int Id { get; set; }
        public string UtcDate { get; set; }
        public decimal Distance { get; set; }
        public System.TimeSpan TotalTime { get; set; }
        public decimal TotalTimeInSeconds { get; set; }
        public decimal AverageSpeed { get; set; }
        public decimal TotalClimb { get; set; }
        public decimal TotalDescent { get; set; }
        public IEnumerable<PointViewModel> Points { get; set; }
        public IEnumerable<PaceViewModel> Paces { get; set; }
        public string DistanceMetric { get; set; }
        public string AltituteMetric { get; set; }
        public string Icon { get; set; }
        public string TrackType { get; set; }
        public string Description { get; set; }
        public int Calories { get; set; }

        /// <summary>
        /// The workout of this track with its points. The service sends the distance in km, climb
        /// and descent in m and the average speed in km/h; UtcDate is the start.
        /// </summary>
        public Workout ToModel()
        {
            // A null Points list gives a workout with no points. Each TimeUtc is parsed with
            // DateTime.Parse under the current culture, and Speed is left at 0 because the view
            // model carries none.
            var points = (Points ?? Enumerable.Empty<PointViewModel>()).Select(p => new Point { Latitude = (double)p.Latitude, Longitude = (double)p.Longitude, Altitude = (double)p.Elevation, DateTime = DateTime.Parse(p.TimeUtc) }).ToList();
            // StopTime is derived rather than sent: a start of 08:00 with TotalTime 1:30:00 gives
            // a StopTime of 09:30.
            var startTime = DateTime.Parse(UtcDate);
            // Distance goes from km to m, so 5.25 becomes 5250. With no points, DefaultIfEmpty
            // makes both elevation extremes 0. Enum.Parse is case-sensitive and throws on a
            // TrackType that names no WorkoutType, so a single bad track stops the whole
            // conversion.
            return new Workout
            {
                StartTime = startTime,
                StopTime = startTime + TotalTime,
                Duration = TotalTime,
                Distance = (double)Distance * 1000,
                AverageSpeed = (double)AverageSpeed,
                TotalClimb = (double)TotalClimb,
                TotalDescend = (double)TotalDescent,
                MinElevation = points.Select(p => p.Altitude).DefaultIfEmpty().Min(),
                MaxElevation = points.Select(p => p.Altitude).DefaultIfEmpty().Max(),
                Calories = Calories,
                Description = Description,
                Type = (WorkoutType)Enum.Parse(typeof(WorkoutType), TrackType),
                UploadStatus = WorkoutUploadStatus.Done,
                Points = points
            };
        }
    }
}
