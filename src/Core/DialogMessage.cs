using System.Threading.Tasks;
using TrackerApp.Interfaces;
using Xamarin.Forms;

namespace TrackerApp.Core
{
    /// <summary>
    /// Shows alerts on the current main page.
    /// </summary>
    public class DialogMessage : IDialogMessage
    {
        /// <summary>
        /// With hasCancel the user chooses OK (true) or Cancel (false); without it the only
        /// button is OK and the answer is true.
        /// </summary>
        public async Task<bool> DisplayAlert(string title, string message, bool hasCancel)
        {
            if (hasCancel)
            {
                return await Application.Current.MainPage.DisplayAlert(title, message, "OK", "Cancel");
            }

            await Application.Current.MainPage.DisplayAlert(title, message, "OK");
            return true;
        }
    }
}
