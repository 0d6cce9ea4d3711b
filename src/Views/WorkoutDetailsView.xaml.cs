/*
 * Shows one workout's details: the constructor resolves the workout view model from the container,
 * binds it and passes the page's map to it, and each time the page appears on iOS it resets the
 * status bar style.
 */
using SkiaSharp;
using TrackerApp.Core;
using TrackerApp.Interfaces;
using TrackerApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace TrackerApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WorkoutDetailsView : ContentPage
	{
		public WorkoutDetailsView()
		{
			InitializeComponent();
			// splitsList exists only after InitializeComponent, so its template is set here.
			splitsList.ItemTemplate = CreateSplitItemTemplate();

			var viewmodel = Container.Resolve<WorkoutItemViewModel>();
			BindingContext = viewmodel;
			if (viewmodel != null)
			{
				// The map view model drives the map control only when a view model was resolved.
				viewmodel.MapViewModel.Map = map;
			}
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == Device.iOS)
            {
                Container.Resolve<IHelperService>().SetStatusBarStyle();
            }
        }
    }
}
