/*
 * Start page that registers its navigation in the container, binds a resolved StartViewModel and,
 * on appearing, may show a rating popup once the stored run count reaches one of a fixed set of
 * values.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using TrackerApp.Controls;
using TrackerApp.Core;
using TrackerApp.Interfaces;
using TrackerApp.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrackerApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartView : ContentPage
    {
        /// <summary>
        /// Static, so it is shared by all instances, but each constructor call resets it to false.
        /// </summary>
        private static bool isRateDisplayed;
        private ISettings settings;

        public StartView()
        {
            InitializeComponent();
            // Registered before resolving so the view model and OnAppearing can resolve this
            // page's INavigation.
            Container.RegisterInstance(Navigation);
            BindingContext = Container.Resolve<StartViewModel>();
            isRateDisplayed = false;
            settings = Container.Resolve<ISettings>();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            this.ForceLayout();
            if (Device.RuntimePlatform == Device.iOS)
            {
                Container.Resolve<IHelperService>().SetStatusBarStyle();
            }

            // For example, a run count of 15 qualifies and 16 does not.
            if (settings.RunCount == 4 || settings.RunCount == 8 ||
                settings.RunCount == 15 || settings.RunCount == 27 ||
                settings.RunCount == 42 || settings.RunCount == 63 ||
                settings.RunCount == 88 || settings.RunCount == 99)
            {
                if (!settings.IsRated)
                {
                    if (!isRateDisplayed)
                    {
                        try
                        {
                            await Container.Resolve<INavigation>().PushPopupAsync(new RatePopUp());
                        }
                        catch
                        {

                        }
                    }

                    // Set even when the push threw, so the popup is not retried until the flag is
                    // reset.
                    isRateDisplayed = true;
                }
            }
        }
    }
}
