/*
 * Runs an in-app store purchase and reports its outcome. MakePurchase connects to the store and
 * returns success at once when the product already appears among in-app purchases. Otherwise it
 * buys the product and acknowledges a purchased result. It disconnects in all cases, and failures
 * are shown through the dialog service.
 */
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using TrackerApp.Interfaces;
using Xamarin.Forms;

namespace TrackerApp.Core
{
    /// <summary>
    /// Success with ShowSuccessMessage false means the item was already owned; both true means a
    /// new purchase just completed.
    /// </summary>
    public class PurchaseResult
    {
        public bool Success { get; set; }
        public bool ShowSuccessMessage { get; set; }
    }

    public class PaymentService
    {
        /// <summary>
        /// Returns Success false after a failed connection, a null purchase, any exception, or a
        /// purchase whose state is not Purchased; that last case shows no dialog. The finally block
        /// disconnects even after the early returns.
        /// </summary>
        public static async Task<PurchaseResult> MakePurchase(string productId, IDialogMessage dialogService, bool isSubscribtion = false)
        {
            try
            {
                bool connected = await CrossInAppBilling.Current.ConnectAsync(true);

                if (!connected)
                {
                    Device.BeginInvokeOnMainThread(() => dialogService.DisplayAlert("Track My Trails", "Couldn't connect to store. Check your internet connection and try again.", false));

                    return new PurchaseResult() { Success = false };
                }

                if (await WasItemPurchased(productId))
                    return new PurchaseResult() { Success = true };

                var purchase = await CrossInAppBilling.Current.PurchaseAsync(productId, isSubscribtion? ItemType.Subscription : ItemType.InAppPurchase);

                if (purchase == null)
                {
                    Device.BeginInvokeOnMainThread(() => dialogService.DisplayAlert("Track My Trails", "Unable to process payment. Please try again.", false));
                }
                else
                {
                    _ = purchase.Id;
                    string token = purchase.PurchaseToken;

                    if (purchase.State == PurchaseState.Purchased)
                    {
                        await CrossInAppBilling.Current.AcknowledgePurchaseAsync(token);
                        return new PurchaseResult() { Success = true, ShowSuccessMessage = true };
                    }
                }
            }
            catch (System.Exception)
            {
                Device.BeginInvokeOnMainThread(() => dialogService.DisplayAlert("Track My Trails", "An error occured while processing payment. Please try again.", false));
            }
            finally
            {
                await CrossInAppBilling.Current.DisconnectAsync();
            }

            return new PurchaseResult() { Success = false };
        }

        /// <summary>
        /// Looks only at in-app purchase items, whatever item type MakePurchase was asked for. A
        /// null list counts as not purchased.
        /// </summary>
        static async Task<bool> WasItemPurchased(string productId)
        {
            var purchases = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.InAppPurchase);

            if (purchases?.Any(p => p.ProductId == productId) == true)
                return true;

            return false;
        }
    }
}
