namespace TrackerApp.Interfaces
{
    /// <summary>
    /// Service for running application in foreground on Android
    /// </summary>
    public interface IForegroundService
    {
        /// <summary>
        /// Start service
        /// </summary>
        void StartService();

        /// <summary>
        /// Stop service
        /// </summary>
        void StopService();
    }
}
