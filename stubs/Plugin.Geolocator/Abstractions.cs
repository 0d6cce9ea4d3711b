// Stand-in for the Plugin.Geolocator package: the types its GPS device hands out.
using System;
using System.Threading.Tasks;

namespace Plugin.Geolocator.Abstractions
{
    /// <summary>
    /// A GPS device.
    /// </summary>
    public interface IGeolocator
    {
        /// <summary>
        /// This interface lacks the GetPositionAsync and IsListening members that
        /// Plugin.Geolocator's IGeolocator has.
        /// </summary>
        event EventHandler<PositionEventArgs> PositionChanged;

        event EventHandler<PositionErrorEventArgs> PositionError;

        bool IsGeolocationEnabled { get; }

        bool IsGeolocationAvailable { get; }

        double DesiredAccuracy { get; set; }

        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null);

        Task<bool> StopListeningAsync();
    }

    /// <summary>
    /// One GPS fix.
    /// </summary>
    public class Position
    {
        /// <summary>
        /// There is no Heading here, unlike Plugin.Geolocator's Position.
        /// </summary>
        public Position()
        {
        }

        public Position(double latitude, double longitude)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Altitude { get; set; }

        /// <summary>
        /// Speed in meters per second.
        /// </summary>
        public double Speed { get; set; }

        /// <summary>
        /// Horizontal accuracy in meters.
        /// </summary>
        public double Accuracy { get; set; }

        public double AltitudeAccuracy { get; set; }

        public DateTimeOffset Timestamp { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            this.Position = position;
        }

        public Position Position { get; }
    }

    public class PositionErrorEventArgs : EventArgs
    {
        public PositionErrorEventArgs(GeolocationError error)
        {
            this.Error = error;
        }

        public GeolocationError Error { get; }
    }

    public enum GeolocationError
    {
        PositionUnavailable,
        Unauthorized
    }

    /// <summary>
    /// How the phone should listen in the background.
    /// </summary>
    public class ListenerSettings
    {
        public ActivityType ActivityType { get; set; }

        public bool AllowBackgroundUpdates { get; set; }

        public double? DeferralDistanceMeters { get; set; }

        public bool PauseLocationUpdatesAutomatically { get; set; }

        public bool ShowsBackgroundLocationIndicator { get; set; }
    }

    public enum ActivityType
    {
        Other,
        AutomotiveNavigation,
        Fitness,
        OtherNavigation
    }
}
