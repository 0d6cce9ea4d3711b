using System.Threading.Tasks;
using Plugin.StoreReview;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using TrackerApp.Core;
using TrackerApp.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrackerApp.Views
{
    /// <summary>
    /// Asks the user to rate the app now or later; either choice closes it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RatePopUp : PopupPage
    {
        /// <summary>
        /// The app's id in the store, for its review page.
        /// </summary>
        public const string appId = "YOUR_STORE_APP_ID";

        public RatePopUp()
        {
            RateCommand = new Command(async () =>
            {
                CrossStoreReview.Current.OpenStoreReviewPage(appId);
                Container.Resolve<ISettings>().IsRated = true;
                await Close();
            });
            LaterCommand = new Command(async () => await Close());
            InitializeComponent();
            BindingContext = this;
        }

        public Command RateCommand { get; }

        public Command LaterCommand { get; }

        private async Task Close()
        {
            // Closing fails only when the popup is not shown.
            try
            {
                await PopupNavigation.Instance.PopAsync();
            }
            catch { }
        }
    }
}
