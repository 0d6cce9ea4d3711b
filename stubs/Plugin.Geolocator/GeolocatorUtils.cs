// Stand-in for the Plugin.Geolocator package: great-circle distance between fixes.
using System;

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
        /// Great-circle (haversine) distance between two points, on an earth of 6371 km (3959 mi) radius.
        /// </summary>
        public static double CalculateDistance(double latitudeStart, double longitudeStart, double latitudeEnd, double longitudeEnd, DistanceUnits units = DistanceUnits.Kilometers)
        {
            var radius = units == DistanceUnits.Miles ? 3959.0 : 6371.0;
            var dLat = ToRadians(latitudeEnd - latitudeStart);
            var dLon = ToRadians(longitudeEnd - longitudeStart);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                Math.Cos(ToRadians(latitudeStart)) * Math.Cos(ToRadians(latitudeEnd)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return radius * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
    }
}
