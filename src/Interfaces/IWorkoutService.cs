/*
 * Declares the operations for moving workouts between the app and a remote service: syncing,
 * login, export, upload, sharing, saving and deleting. Export, Upload and Share each accept either
 * a view model or an IWorkout. Upload and download progress reach listeners through two events.
 */
using System;
using System.Threading.Tasks;
using TrackerApp.Core;
using TrackerApp.ViewModels;

namespace TrackerApp.Interfaces
{
    public interface IWorkoutService
    {
        event UploadStatus UploadStatusChanged;
        event DownloadStatus DownloadStatusChanged;
        Task SyncWorkouts();
        /// <summary>
        /// The loginClosed callback is passed in so the caller can react once the login view
        /// closes.
        /// </summary>
        Task ShowLoginView(Action loginClosed);
        void Export(WorkoutViewModel workout, string FileName);
        Task Upload(WorkoutViewModel workout);
        Task<string> Share(WorkoutViewModel workout);
        Task<string> Share(IWorkout workout);
        Task Save(WorkoutViewModel workout);
        void SaveDescription(WorkoutItemViewModel workout);
        
        void ChangeStatus(IWorkout workout, WorkoutUploadStatus status);
        void Export(IWorkout workout, string FileName);
        Task Upload(IWorkout workout);
        void Delete(IWorkout workout);        

    }
}
