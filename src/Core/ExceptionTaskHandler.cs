using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using TrackerApp.Interfaces;

namespace TrackerApp.Core
{
    /// <summary>
    /// Runs HTTP calls so that a lost connection or a time-out reaches the caller as a failed
    /// response: every caller disposes the answer and reads IsSuccessStatusCode.
    /// </summary>
    public class ExceptionTaskHandler : IExceptionTaskHandler
    {
        readonly IDialogMessage dialogMessage;

        public ExceptionTaskHandler(IDialogMessage dialogMessage)
        {
            this.dialogMessage = dialogMessage;
        }

        public async Task<HttpResponseMessage> ExecuteInExceptionWrapper(Func<Task<HttpResponseMessage>> task, Action retryAction = null, bool showMessage = true)
        {
            try
            {
                return await task();
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                if (showMessage)
                {
                    // A retry is offered only when the caller gave something to retry.
                    if (retryAction == null)
                    {
                        await dialogMessage.DisplayAlert("Connection error", "The service couldn't be reached. Check your internet connection and try again.", false);
                    }
                    else if (await dialogMessage.DisplayAlert("Connection error", "The service couldn't be reached. Do you want to try again?", true))
                    {
                        retryAction();
                    }
                }

                return new HttpResponseMessage(HttpStatusCode.ServiceUnavailable);
            }
        }
    }
}
