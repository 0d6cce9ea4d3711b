// Stand-in for the Com.OneSignal package: the push service's types, as the app's callers use them.
using System.Collections.Generic;

namespace Com.OneSignal.Abstractions
{
    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public delegate void NotificationReceived(OSNotification notification);

    public delegate void IdsAvailableCallback(string playerID, string pushToken);

    /// <summary>
    /// The push service on this device.
    /// </summary>
    public interface IOneSignal
    {
        /// <summary>
        /// The handler given for a tapped notification, kept so the host or a test can deliver one.
        /// </summary>
        NotificationOpened NotificationOpened { get; }

        /// <summary>
        /// The handler given for a received notification.
        /// </summary>
        NotificationReceived NotificationReceived { get; }

        OneSignalBuilder StartInit(string appId);

        /// <summary>
        /// Answers at once with this device's id and no push token.
        /// </summary>
        void IdsAvailable(IdsAvailableCallback callback);
    }

    /// <summary>
    /// Collects the handlers; <see cref="EndInit"/> gives them to the service.
    /// </summary>
    public class OneSignalBuilder
    {
        readonly OneSignalImplementation oneSignal;
        NotificationOpened opened;
        NotificationReceived received;

        internal OneSignalBuilder(OneSignalImplementation oneSignal)
        {
            this.oneSignal = oneSignal;
        }

        /// <summary>
        /// Display settings of the phone; nothing to set here.
        /// </summary>
        public OneSignalBuilder Settings(Dictionary<string, bool> settings) => this;

        /// <summary>
        /// How a notification shows while the app is open; nothing shows here but the handler.
        /// </summary>
        public OneSignalBuilder InFocusDisplaying(OSInFocusDisplayOption display) => this;

        public OneSignalBuilder HandleNotificationOpened(NotificationOpened handler)
        {
            this.opened = handler;
            return this;
        }

        public OneSignalBuilder HandleNotificationReceived(NotificationReceived handler)
        {
            this.received = handler;
            return this;
        }

        public void EndInit()
        {
            this.oneSignal.Init(this.opened, this.received);
        }
    }

    public class OSNotification
    {
        public OSNotificationPayload payload;
    }

    public class OSNotificationPayload
    {
        public string body;

        public Dictionary<string, object> additionalData;
    }

    public class OSNotificationOpenedResult
    {
        public OSNotification notification;
    }

    public enum OSInFocusDisplayOption
    {
        None,
        InAppAlert,
        Notification
    }
}
