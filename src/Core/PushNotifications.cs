/*
 * Sets up push notification handling with the OneSignal SDK and sends notifications to single
 * devices. Initialize registers the open and receive handlers. It also stores this device's player
 * ID in settings as PushId, a value PushNotification can later take as its target.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using TrackerApp.Interfaces;
using Xamarin.Forms;

namespace TrackerApp.Core
{
    public static class PushNotifications
    {
        public const string appId = "YOUR_ONESIGNAL_APP_ID";

        public static void Initialize()
        {
            // Turns the automatic permission prompt off, in-app launch URLs on, and the SDK's own
            // display while the app is in focus off. Received notifications are shown through the
            // app's dialog instead.
            OneSignal.Current.StartInit(appId)
                .Settings(new Dictionary<string, bool>()
                {
                    { "kOSSettingsKeyAutoPrompt", false },
                    { "kOSSettingsKeyInAppLaunchURL", true }
                })
                .InFocusDisplaying(OSInFocusDisplayOption.None)
                .HandleNotificationOpened((OSNotificationOpenedResult result) =>
                {
                    // A notification with a stats key in its additional data sets the pending
                    // stats flag on App and sends a Stats message with appId as the sender.
                    if (result.notification.payload.additionalData.ContainsKey("stats"))
                    {
                        App.IsPushNotificationStats7ActionPending = true;
                        MessagingCenter.Send<string>(appId, "Stats");
                    }
                }).HandleNotificationReceived(async (OSNotification notification) =>
                {
                    await Container.Resolve<IDialogMessage>().DisplayAlert("Track My Trails", notification.payload.body, false);
                })
                .EndInit();

            // The player ID reported by the SDK is saved as PushId and settings are refreshed; the
            // push token is not used.
            OneSignal.Current.IdsAvailable((string playerID, string pushToken) =>
            {
                ISettings settings = Container.Resolve<ISettings>();
                settings.PushId = playerID;
                settings.RefreshSettings();
            });
        }

        /// <summary>
        /// Sends the text as English content to exactly one player ID under this app id.
        /// </summary>
        public static async Task PushNotification(string pushId, string text)
        {
            var notificationContents = new Dictionary<string, object>();
            notificationContents["contents"] = new Dictionary<string, string>() { { "en", text } };
            notificationContents["include_player_ids"] = new List<string>() { pushId };
            notificationContents["app_id"] = appId;
            await OneSignalExtensions.PostNotificationAsync(OneSignal.Current, notificationContents);
        }
    }
}
