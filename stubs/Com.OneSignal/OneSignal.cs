// Stand-in for the Com.OneSignal package: the push service, with a device id made once per run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Com.OneSignal.Abstractions;

namespace Com.OneSignal
{
    public static class OneSignal
    {
        public static IOneSignal Current { get; } = new OneSignalImplementation();
    }

    public class OneSignalImplementation : IOneSignal
    {
        readonly string deviceId = Guid.NewGuid().ToString();

        public NotificationOpened NotificationOpened { get; private set; }

        public NotificationReceived NotificationReceived { get; private set; }

        public OneSignalBuilder StartInit(string appId) => new OneSignalBuilder(this);

        public void IdsAvailable(IdsAvailableCallback callback)
        {
            callback(this.deviceId, null);
        }

        internal void Init(NotificationOpened opened, NotificationReceived received)
        {
            this.NotificationOpened = opened;
            this.NotificationReceived = received;
        }
    }

    public static class OneSignalExtensions
    {
        /// <summary>
        /// Sends a notification; when <c>include_player_ids</c> holds this device's id, it is delivered to the
        /// received handler with the "en" text of <c>contents</c> and the <c>data</c> dictionary.
        /// </summary>
        /// <returns>The service's answer: how many devices it reached.</returns>
        public static Task<Dictionary<string, object>> PostNotificationAsync(this IOneSignal oneSignal, Dictionary<string, object> contents)
        {
            string deviceId = null;
            oneSignal.IdsAvailable((playerID, pushToken) => deviceId = playerID);

            var recipients = 0;
            if (contents.TryGetValue("include_player_ids", out var ids) && ids is IEnumerable<string> players && players.Contains(deviceId))
            {
                recipients = 1;
                contents.TryGetValue("contents", out var texts);
                contents.TryGetValue("data", out var data);
                string body = null;
                (texts as IDictionary<string, string>)?.TryGetValue("en", out body);
                oneSignal.NotificationReceived?.Invoke(new OSNotification
                {
                    payload = new OSNotificationPayload
                    {
                        body = body,
                        additionalData = data as Dictionary<string, object> ?? new Dictionary<string, object>()
                    }
                });
            }

            return Task.FromResult(new Dictionary<string, object> { { "recipients", recipients } });
        }
    }
}
