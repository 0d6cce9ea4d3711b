/*
 * Code-behind for a page with a map and a stats expander. InitPosition centres the exposed map on
 * the device's last known location within a 4 km radius. On each appearance the page forces the
 * start button to re-lay out after a half-second delay, and on iOS with the light theme it asks
 * the helper service to set the status bar style. Gestures open, close or toggle the expander.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using TrackerApp.Controls;
using TrackerApp.Interfaces;
using TrackerApp.Core;

namespace TrackerApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeView : ContentPage
    {
        public Map Map { get { return map; } }

        public HomeView()
        {
            InitializeComponent();
        }


        public async Task InitPosition()
        {
            try
            {
                // Any failure here, including a null location, is swallowed by the empty catch and
                // leaves the map region unchanged.
                var location = await Geolocation.GetLastKnownLocationAsync();

                var mapSpan = MapSpan.FromCenterAndRadius(new Position(location.Latitude, location.Longitude), Distance.FromKilometers(4));
                map.MoveToRegion(mapSpan);
            }
            catch
            {

            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            //fixes bug where button text does not get vertically centered until app restart...

            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                // Reassigning the option and then restoring it forces a new layout pass. The
                // assignments run on the main thread because the timer callback may not.
                Device.BeginInvokeOnMainThread(() =>
                {
                    btnStart.HorizontalOptions = LayoutOptions.Center;
                    btnStart.HorizontalOptions = LayoutOptions.FillAndExpand;
                });

                // Returning false stops the timer, so this runs once per appearance.
                return false;
            });



            if (Device.RuntimePlatform == "iOS" && Application.Current.RequestedTheme == OSAppTheme.Light)
            {
                Container.Resolve<IHelperService>().SetStatusBarStyle();
            }
        }

        void SwipeGestureRecognizer_SwipedUp(System.Object sender, Xamarin.Forms.SwipedEventArgs e)
        {            
            statsExpander.IsExpanded = true;
        }

        void SwipeGestureRecognizer_SwipedDown(System.Object sender, Xamarin.Forms.SwipedEventArgs e)
        {
            statsExpander.IsExpanded = false;
        }

        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            statsExpander.IsExpanded = !statsExpander.IsExpanded;
        }
    }
}
