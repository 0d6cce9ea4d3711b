/*
 * Runs a caller-supplied HTTP task through a wrapper, with an optional retry action and a
 * showMessage flag that defaults to true.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace TrackerApp.Interfaces
{   
    public interface IExceptionTaskHandler
    {
        Task<HttpResponseMessage> ExecuteInExceptionWrapper(Func<Task<HttpResponseMessage>> task, System.Action retryAction = null, bool showMessage = true);
    }
}
