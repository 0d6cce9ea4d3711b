/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using TrackerApp.Models;
using TrackerApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrackerApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UploadedWorkoutsView : ContentPage
    {
        public UploadedWorkoutsView()
        {
            // Builds the controls declared in the page's XAML; without this call the page shows
            // nothing.
            InitializeComponent();
        }
    }
}
