using TrackerApp.Core;
using TrackerApp.Interfaces;
using TrackerApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrackerApp
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsView
	{
		/// <summary>
		/// Builds the page and resolves its view model from the container; all bindings in the
		/// markup, including the login, logout and link commands, read from that view model.
		/// </summary>
		public SettingsView()
		{
			InitializeComponent();
			BindingContext = Container.Resolve<SettingsViewModel>();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			//when this scren is loaded we will force it to load and fit on the scren (especially useful with banners showing for example)
			ForceLayout();


			//when this screen is loaded set the colour of the menu bar to have black text etc
			if (Device.RuntimePlatform == "iOS")
			{
				// Status bar style is set on every appearance, not once, so returning from another
				// screen restores it.
				Container.Resolve<IHelperService>().SetStatusBarStyle();
			}
		}
	}
}
