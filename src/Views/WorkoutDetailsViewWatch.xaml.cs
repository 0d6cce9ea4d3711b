/*
 * A Xamarin.Forms page that builds its compiled XAML layout, then binds it to a
 * WorkoutItemViewModel taken from the shared container.
 */
using TrackerApp.Core;
using TrackerApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrackerApp.Views
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WorkoutDetailsViewWatch : ContentPage
	{
		public WorkoutDetailsViewWatch ()
		{
			InitializeComponent ();

            // Setting the BindingContext after InitializeComponent lets the bindings declared in
            // XAML resolve against this view model.
            var statisticsViewModel = Container.Resolve<WorkoutItemViewModel>();
            BindingContext = statisticsViewModel;
        }
	}
}
