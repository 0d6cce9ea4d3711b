using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrackerApp.Views
{
    /// <summary>
    /// About page; SettingsViewModel.AboutCommand opens it bound to AboutViewModel.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutView : ContentPage
    {
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
