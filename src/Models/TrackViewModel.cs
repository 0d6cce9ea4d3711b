using System.Collections.Generic;

namespace TrackerApp.Models
{
    /// <summary>
    /// Track summary received over the network, with display units and icon given as strings
    /// alongside the numeric totals.
    /// </summary>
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
    }
}
