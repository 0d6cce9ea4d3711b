// Stand-in for the Xamarin.Essentials package: the battery saver, which is off on this machine.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Battery saver state of the device.
    /// </summary>
    public static class Battery
    {
        /// <summary>
        /// The saver is never on here.
        /// </summary>
        public static EnergySaverStatus EnergySaverStatus => EnergySaverStatus.Off;

        /// <summary>
        /// Raised when the saver is switched; it never is here, so handlers are not kept.
        /// </summary>
        public static event EventHandler<EnergySaverStatusChangedEventArgs> EnergySaverStatusChanged
        {
            add { }
            remove { }
        }
    }

    public enum EnergySaverStatus
    {
        Unknown,
        On,
        Off
    }

    public class EnergySaverStatusChangedEventArgs : EventArgs
    {
        public EnergySaverStatusChangedEventArgs(EnergySaverStatus energySaverStatus)
        {
            this.EnergySaverStatus = energySaverStatus;
        }

        public EnergySaverStatus EnergySaverStatus { get; }
    }
}
