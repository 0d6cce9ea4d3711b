/*
 * Page that shows stats bound to a StatsViewModel from the container and, on iOS, resets the
 * status bar style each time it appears.
 */
using TrackerApp.ViewModels;
using Xamarin.Forms;using TrackerApp.Core;
using Xamarin.Forms.Xaml;

namespace TrackerApp.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StatsView : ContentPage {
		public StatsView()
		{
			InitializeComponent();
			// Assigned after InitializeComponent, so the page's XAML bindings resolve against this
			// resolved view model.
			BindingContext = Container.Resolve<StatsViewModel>();
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            // Runs on every appearance, not only the first.
            if(Device.RuntimePlatform == "iOS"){
                Core.Container.Resolve<Interfaces.IHelperService>().SetStatusBarStyle();
            }
        }
	}
}
