using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrackerApp.Views
{
    /// <summary>
    /// Login and register form; WorkoutService.ShowLoginView binds it to LoginViewModel.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginView : ContentPage
    {
        public LoginView()
        {
            InitializeComponent();
        }
    }
}
