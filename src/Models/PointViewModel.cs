/*
 * Holds one track point as decimal values, with its time kept as text that TrackViewModel.ToModel
 * parses.
 */
namespace TrackerApp.Models
{
    public class PointViewModel
    {
        public decimal Longitude { get; set; }
        public decimal Latitude { get; set; }
        public string TimeUtc { get; set; }
        public decimal Elevation { get; set; }
    }
}
