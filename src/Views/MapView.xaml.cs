/*
 * Shows the workout route on a map page. The constructor takes the shared workout view model,
 * subscribes to its GPS change event, draws once right away, and then applies the saved map type.
 * On each GPS change the recorded points are redrawn as one time-ordered line, and the map zooms
 * to fit them. With no points yet, the map centres on the device's last known location instead.
 */
using System;
using System.Linq;
using Plugin.Geolocator.Abstractions;
using TrackerApp.Core;
using TrackerApp.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace TrackerApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapView : ContentPage
    {
        private WorkoutViewModel viewModel;

        public MapView()
        {
            InitializeComponent();

            viewModel = Container.Resolve<WorkoutViewModel>();
            viewModel.GpsService.GpsChanged -= GpsService_GpsChanged;
            viewModel.GpsService.GpsChanged += GpsService_GpsChanged;
            // Draws once right away with null event args. This runs before BindingContext and
            // viewModel.Map are set, and the handler only reads map and Points.
            GpsService_GpsChanged(this, null);

            BindingContext = viewModel;
            viewModel.Map = map;
            var mapType = Container.Resolve<Interfaces.ISettings>().MapType;

            // Any setting other than these three names leaves the map's default type in place.
            switch (mapType)
            {
                case "Street":
                    if (map != null)
                    {
                        map.MapType = MapType.Street;
                    }
                    break;

                case "Satellite":
                    if (map != null)
                    {
                        map.MapType = MapType.Satellite;
                    }
                    break;

                case "Hybrid":
                    if (map != null)
                    {
                        map.MapType = MapType.Hybrid;
                    }
                    break;
            }
        }

        private async void GpsService_GpsChanged(object sender, EventArgs e)
        {
            if (map == null)
            {
                return;
            }

            if (viewModel.Points.Count > 0)
            {
                var route = new Polyline() { StrokeWidth = 10, StrokeColor = Color.FromHex("#1BA1E2") };
                // Sorting by Timestamp makes the line follow recording order, whatever order the
                // collection holds.
                viewModel.Points.OrderBy(p => p.Timestamp).ToList().ForEach(p => route.Geopath.Add(new Xamarin.Forms.Maps.Position(p.Latitude, p.Longitude)));
                var minLatitude = viewModel.Points.Min(p => p.Latitude);
                var maxLatitude = viewModel.Points.Max(p => p.Latitude);
                var minLongitude = viewModel.Points.Min(p => p.Longitude);
                var maxLongitude = viewModel.Points.Max(p => p.Longitude);

                var centerLatitude = (minLatitude + maxLatitude) / 2;
                var centerLongitude = (minLongitude + maxLongitude) / 2;

                // This is the length of the bounding box's diagonal, so half of it is the radius
                // around the centre. For example, corners 6 km apart give a 3 km radius, and a
                // single point gives a radius of 0.
                var distance = GeolocatorUtils.CalculateDistance(minLatitude, minLongitude, maxLatitude, maxLongitude, GeolocatorUtils.DistanceUnits.Kilometers);

                // Clearing first leaves exactly one route line after each redraw.
                map.MapElements.Clear();
                map.MapElements.Add(route);

                var mapSpan = MapSpan.FromCenterAndRadius(new Xamarin.Forms.Maps.Position(centerLatitude, centerLongitude), Distance.FromKilometers(distance / 2));
                map.MoveToRegion(mapSpan);
            }
            else
            {
                try
                {
                    // This returns null when no location is cached. Reading loc then throws, and
                    // the empty catch leaves the map where it was.
                    var loc = await Geolocation.GetLastKnownLocationAsync();
                    var mapSpan = MapSpan.FromCenterAndRadius(new Xamarin.Forms.Maps.Position(loc.Latitude, loc.Longitude), Distance.FromKilometers(4));
                    map.MoveToRegion(mapSpan);
                }
                catch
                {
                }
            }
        }
    }
}
