/*
 * An awaitable alert abstraction; WorkoutService calls it on the main thread and ignores the bool
 * it returns.
 */
using System.Threading.Tasks;

namespace TrackerApp.Interfaces
{
    public interface IDialogMessage
    {
        Task<bool> DisplayAlert(string title, string message, bool hasCancel);
    }
}
