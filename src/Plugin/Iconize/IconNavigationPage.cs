using Xamarin.Forms;

namespace Plugin.Iconize
{
    /// <summary>
    /// A navigation page whose toolbar can hold icon items; drawing them is the renderer's.
    /// </summary>
    public class IconNavigationPage : NavigationPage
    {
        public IconNavigationPage(Page root)
            : base(root)
        {
        }
    }
}
