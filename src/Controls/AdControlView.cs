/*
 * Declares an empty Xamarin.Forms View subclass whose constructor sets nothing.
 */
using Xamarin.Forms;
using Plugin.InAppBilling;

namespace TrackerApp.Controls
{
	public class AdControlView : View
    {
        public AdControlView()
        {
        }         
    }
}
