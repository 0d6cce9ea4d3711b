namespace TrackerApp.Models
{
    /// <summary>
    /// Time taken over one split of a track, as sent over the network.
    /// </summary>
    public class PaceViewModel
    {
        public decimal Distance { get; set; }
        public System.TimeSpan Time { get; set; }
    }
}
