using TrackerApp.Models;

using System.Threading.Tasks;
using System;
using System.Collections.Generic;

namespace TrackerApp.Interfaces
{
    /// <summary>
    /// Online tracks site
    /// </summary>
    public interface IOnlineTracksService
    {
        /// <summary>
        /// Login into site account
        /// </summary>
        /// <param name="userName">Account username</param>
        /// <param name="password">Account password</param>
        Task<bool> Login(string userName, string password);

        /// <summary>
        /// Register an account
        /// </summary>
        /// <param name="model">Model to be sent</param>
        Task<bool> Register(RegisterBindingModel model);

        /// <summary>
        /// Upload a track using OAuth
        /// </summary>
        /// <param name="model">Model to be sent</param>
        Task<bool> Upload(TrackBindingModel model);

        /// <summary>
        /// Get token for sharing a single workout
        /// </summary>
        Task<string> SharingLogin();

        /// <summary>
        /// Share a track and get an url
        /// </summary>
        /// <param name="model">Model to be sent</param>
        /// <param name="token">OAuth token</param>
        Task<string> Share(TrackBindingModel model, string token);

        /// <summary>
        /// Get account information
        /// </summary>
        Task<AccountInfoViewModel> GetAccountInfo(bool showErrorMessage);
        
        /// <summary>
        /// Get all the workouts in the user's account
        /// </summary>
        Task<IEnumerable<TrackViewModel>> GetWorkouts(Action retryMethod);

        /// <summary>
        /// Get workout by id
        /// </summary>
        Task<TrackViewModel> GetWorkout(int id);

        /// <summary>
        /// Delete workout by id
        /// </summary>
        Task<bool> DeleteWorkout(int id);

        /// <summary>
        /// Ends the account session.
        /// </summary>
        Task Logout();
    }
}
