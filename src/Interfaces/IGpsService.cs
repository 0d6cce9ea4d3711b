using System.Collections.Generic;
using Plugin.Permissions.Abstractions;
using Plugin.Geolocator.Abstractions;
using System;
using System.Threading.Tasks;

namespace TrackerApp.Interfaces
{
    /// <summary>
    /// Produces raw GPS fix readings
    /// </summary>
    public interface IGpsService
    {
        /// <summary>
        /// Fires whenever there's a new GPS location: object's sender are the type of path so you can have different pahts,
        /// also passes the location as EventArgs (GpsProviderEventArgs) to the event.
        /// </summary>
        event EventHandler GpsChanged;

        /// <summary>
        /// Maintain a list with the original points
        /// </summary>
        List<Position> AllPoints { get; set; }

        /// <summary>
        /// Maintain a list with the clean points - kalman filter 
        /// </summary>
        List<Position> KalmanPoints { get; set; }

        /// <summary>
        /// If gps service is enabled
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// Indicates if the service is running
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// STATUS [ON,OFF,PAUSED]
        /// </summary>
        string Status { get; }

        /// <summary>
        /// Last GPS info
        /// </summary>
        Position GPSData { get; }

        /// <summary>
        /// Check and Request permission
        /// </summary>
        /// <param name="permission">Permission to request</param>
        Task<bool> CheckPermissions(Permission permission);

        /// <summary>
        /// Start GPS tracking
        /// </summary>
        Task <bool> Start();

        /// <summary>
        /// Stop GPS tracking
        /// </summary>
        void Stop();
    }
}
