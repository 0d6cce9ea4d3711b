using Xamarin.Forms;

namespace TrackerApp.Storage
{
    /// <summary>
    /// Look settings read by the pages.
    /// </summary>
    public static class UserSettings
    {
        public static ThemeSettings Theme { get; } = new ThemeSettings();
    }

    /// <summary>
    /// Colours of the app's one theme.
    /// </summary>
    public class ThemeSettings
    {
        /// <summary>
        /// Colour of a drawn route.
        /// </summary>
        public Color BuildForeColor { get; } = Color.DodgerBlue;
    }
}
