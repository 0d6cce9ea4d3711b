namespace TrackerApp.Interfaces
{
    /// <summary>
    /// Raised when a workout download starts or ends
    /// </summary>
    public delegate void DownloadStatus(bool started);
}
