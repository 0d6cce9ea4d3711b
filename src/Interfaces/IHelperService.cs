namespace TrackerApp.Interfaces
{
    /// <summary>
    /// Platform specific helper service
    /// </summary>
    public interface IHelperService
    {
        /// <summary>
        /// Platform hook to style the status bar.
        /// </summary>
        void SetStatusBarStyle();
    }
}
