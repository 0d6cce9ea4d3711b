/*
 * Declares numeric codes for upload state, activity kind and upload outcome. WorkoutService sends
 * WorkoutType names as text, so renaming these members changes the uploaded track types.
 */
namespace TrackerApp.Core
{
    public enum WorkoutUploadStatus
    {
        Pending = 0,
        Uploading = 1,
        Done = 2
    }

    public enum WorkoutType
    {
        Running = 0,
        Cycling = 1,
        Walking = 2,
        Hiking = 3,
        Other = 4
    }

    public enum UploadResultType
    {
        NA = 0,
        InternetError = 1,
        LoginError = 2,
        WorkoutError = 3,
        UploadSuccess = 4
    }
}
