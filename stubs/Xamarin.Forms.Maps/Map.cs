// Stand-in for the Xamarin.Forms.Maps package: the map view holds its type, route lines and region; drawing them is the renderer's.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    /// <summary>
    /// The kinds of map the renderer can draw.
    /// </summary>
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid
    }

    /// <summary>
    /// A map view. It keeps what it was told to show, so the app's code runs and tests can read it.
    /// </summary>
    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public MapType MapType
        {
            get { return (MapType)this.GetValue(MapTypeProperty); }
            set { this.SetValue(MapTypeProperty, value); }
        }

        public bool IsShowingUser
        {
            get { return (bool)this.GetValue(IsShowingUserProperty); }
            set { this.SetValue(IsShowingUserProperty, value); }
        }

        /// <summary>
        /// The lines drawn over the map.
        /// </summary>
        public IList<MapElement> MapElements { get; } = new ObservableCollection<MapElement>();

        /// <summary>
        /// The region last moved to; null until MoveToRegion is called.
        /// </summary>
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            this.VisibleRegion = mapSpan;
        }
    }

    /// <summary>
    /// A region of the map: a centre and the radius around it.
    /// </summary>
    public class MapSpan
    {
        private MapSpan(Position center, Distance radius)
        {
            this.Center = center;
            this.Radius = radius;
        }

        public Position Center { get; }

        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            return new MapSpan(center, radius);
        }
    }

    /// <summary>
    /// A point on the map in degrees.
    /// </summary>
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    /// <summary>
    /// A length on the map, kept in metres.
    /// </summary>
    public struct Distance
    {
        public Distance(double meters)
        {
            this.Meters = meters;
        }

        public double Meters { get; }

        public double Kilometers => this.Meters / 1000;

        public static Distance FromMeters(double meters)
        {
            return new Distance(meters);
        }

        public static Distance FromKilometers(double kilometers)
        {
            return new Distance(kilometers * 1000);
        }
    }

    /// <summary>
    /// Something drawn over the map with a stroke.
    /// </summary>
    public class MapElement : Element
    {
        public Color StrokeColor { get; set; }

        public float StrokeWidth { get; set; }
    }

    /// <summary>
    /// A line through the positions of its Geopath, in order.
    /// </summary>
    public class Polyline : MapElement
    {
        public IList<Position> Geopath { get; } = new List<Position>();
    }
}
