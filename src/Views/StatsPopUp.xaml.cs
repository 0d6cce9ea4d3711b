using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using TrackerApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrackerApp.Views
{
    /// <summary>
    /// Period choice for the stats: All time, 6 months, 1 month, 7 days (indexes 0 to 3).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatsPopUp : PopupPage
    {
        private StatsViewModel listener;

        public StatsPopUp()
        {
            SelectCommand = new Command(async (index) =>
            {
                SelectedIndex = int.Parse(index.ToString());
                if (listener != null)
                {
                    listener.SelectedIndex = SelectedIndex;
                }

                // Closing fails only when the popup is not shown; the choice still counts.
                try
                {
                    await PopupNavigation.Instance.PopAsync();
                }
                catch { }
            });
            InitializeComponent();
            BindingContext = this;
        }

        /// <summary>
        /// The period shown as chosen.
        /// </summary>
        public int SelectedIndex { get; set; }

        /// <summary>
        /// Takes the period's index as its parameter.
        /// </summary>
        public Command SelectCommand { get; }

        /// <summary>
        /// The view model that receives the chosen period.
        /// </summary>
        public void SetListener(StatsViewModel listener)
        {
            this.listener = listener;
        }
    }
}
