namespace TrackerApp.Interfaces
{
    /// <summary>
    /// Helper service for running application in foreground on Android
    /// </summary>
    public interface INotificationUpdateService
    {
        /// <summary>
        /// Updates the text of the foreground notification.
        /// </summary>
        void SetText(string text);
    }
}
