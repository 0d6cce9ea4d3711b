/*
 * Groups a track's start and stop times, its type name, its description and its PointViewModel
 * points into one object.
 */
using System.Collections.Generic;

namespace TrackerApp.Models
{
    public class TrackBindingModel
    {
        public System.DateTime StartTime { get; set; }
        public System.DateTime StopTime { get; set; }
        public string TrackType { get; set; }
        public string Description { get; set; }
        public IEnumerable<PointViewModel> Points { get; set; }
    }
}
