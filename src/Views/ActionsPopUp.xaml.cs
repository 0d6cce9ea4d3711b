using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrackerApp.Views
{
    /// <summary>
    /// Workout actions; the chosen one is sent as the "Action" message, which
    /// WorkoutItemViewModel.DoAction handles (and closes this popup).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionsPopUp : PopupPage
    {
        public ActionsPopUp()
        {
            ActionCommand = new Command(action => MessagingCenter.Send<ActionsPopUp, string>(this, "Action", (string)action));
            InitializeComponent();
            BindingContext = this;
        }

        /// <summary>
        /// Takes the action name (Upload, Resume, Delete or Share) as its parameter.
        /// </summary>
        public Command ActionCommand { get; }
    }
}
