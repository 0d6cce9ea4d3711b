/*
 * Page code-behind that takes its view model from Container and, on iOS only, has a resolved
 * helper service set the status bar style.
 */
using Plugin.Iconize;
using TrackerApp.Core;
using TrackerApp.Interfaces;
using TrackerApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrackerApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkoutsView : ContentPage
    {
        public WorkoutsView()
        {
            InitializeComponent();
            BindingContext = Container.Resolve<WorkoutListViewModel>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This runs each time the page becomes visible, not only once.
            if (Device.RuntimePlatform == Device.iOS)
                Container.Resolve<IHelperService>().SetStatusBarStyle();
        }
    }
}
