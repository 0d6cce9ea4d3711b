using System.Collections.Generic;
using System.Linq;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Point = TrackerApp.Models.Point;
using Position = Xamarin.Forms.Maps.Position;

namespace TrackerApp.ViewModels
{
    /// <summary>
    /// Draws a saved workout's route on the map it is given and zooms the map to fit the route.
    /// </summary>
    public class MapViewModel : BaseViewModel
    {
        private readonly List<Point> points;
        private Map map;

        public MapViewModel(List<Point> points)
        {
            this.points = points;
        }

        /// <summary>
        /// Setting the map draws the route on it at once; with no points the map is left as it is.
        /// </summary>
        public Map Map
        {
            get
            {
                return this.map;
            }
            set
            {
                this.map = value;
                this.DrawRoute();
                this.OnPropertyChanged("Map");
            }
        }

        private void DrawRoute()
        {
            if (this.map == null || this.points == null || this.points.Count == 0)
            {
                return;
            }

            // The line follows the points in time order, as the live map draws it.
            var route = new Polyline() { StrokeWidth = 10, StrokeColor = Color.FromHex("#1BA1E2") };
            this.points.OrderBy(p => p.DateTime).ToList().ForEach(p => route.Geopath.Add(new Position(p.Latitude, p.Longitude)));

            var minLatitude = this.points.Min(p => p.Latitude);
            var maxLatitude = this.points.Max(p => p.Latitude);
            var minLongitude = this.points.Min(p => p.Longitude);
            var maxLongitude = this.points.Max(p => p.Longitude);

            // Half the bounding box diagonal, in kilometres, is the radius that fits the whole
            // route around the box centre.
            var distance = GeolocatorUtils.CalculateDistance(minLatitude, minLongitude, maxLatitude, maxLongitude, GeolocatorUtils.DistanceUnits.Kilometers);

            this.map.MapElements.Clear();
            this.map.MapElements.Add(route);
            this.map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position((minLatitude + maxLatitude) / 2, (minLongitude + maxLongitude) / 2), Distance.FromKilometers(distance / 2)));
        }
    }
}
