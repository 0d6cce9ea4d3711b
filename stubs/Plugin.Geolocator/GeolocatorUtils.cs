// Stand-in for the Plugin.Geolocator package: great-circle distance between fixes.

namespace Plugin.Geolocator.Abstractions
{
    /// <summary>
    /// Distance helpers.
    /// </summary>
    public static class GeolocatorUtils
    {
        public enum DistanceUnits
        {
            Kilometers,
            Miles
        }

        /// <summary>
        /// Great-circle distance between two positions.
        /// </summary>
        public static double CalculateDistance(this Position position, Position position2, DistanceUnits units = DistanceUnits.Kilometers)
        {
            return CalculateDistance(position.Latitude, position.Longitude, position2.Latitude, position2.Longitude, units);
        }

        /// <summary>
        /// Great-circle distance, as the Xamarin.Essentials stand-in works it out.
        /// </summary>
        public static double CalculateDistance(double latitudeStart, double longitudeStart, double latitudeEnd, double longitudeEnd, DistanceUnits units = DistanceUnits.Kilometers)
        {
            return Xamarin.Essentials.Location.CalculateDistance(latitudeStart, longitudeStart, latitudeEnd, longitudeEnd,
                units == DistanceUnits.Miles ? Xamarin.Essentials.DistanceUnits.Miles : Xamarin.Essentials.DistanceUnits.Kilometers);
        }
    }
}
