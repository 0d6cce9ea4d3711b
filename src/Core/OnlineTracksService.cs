/*
 * Client for the tracking web service: token login, registration, account info, track upload,
 * listing, fetch, delete and sharing, and logout. Login stores the returned access token in
 * settings. Each later authenticated call puts settings.Token into the shared HttpClient's default
 * Authorization header before sending. Share instead uses a token passed in, such as one from
 * SharingLogin. Every request goes through exceptionTaskHandler.ExecuteInExceptionWrapper, some
 * with a retry callback or an error-message flag.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TrackerApp.Interfaces;
using TrackerApp.Models;
using System.Net.Http;
using System.Net.Http.Headers;

namespace TrackerApp.Core
{
    public class OnlineTracksService : IOnlineTracksService
    {
        /// <summary>
        /// Base address read once per instance from the TRACKER_SERVICE_URL environment variable,
        /// falling back to a fixed default when the variable is unset.
        /// </summary>
        readonly string serviceUrl = System.Environment.GetEnvironmentVariable("TRACKER_SERVICE_URL") ?? "https://tracker-service.example/TrackerService";

        readonly ISettings settings;
        readonly IExceptionTaskHandler exceptionTaskHandler;
        /// <summary>
        /// One HttpClient per service instance. Its default headers are shared by all calls, so the
        /// Authorization value set by the latest call is what the next request carries.
        /// </summary>
        readonly HttpClient client;

        public OnlineTracksService(ISettings settings, IExceptionTaskHandler exceptionTaskHandler)
        {
            this.settings = settings;
            this.exceptionTaskHandler = exceptionTaskHandler;
            this.client = new HttpClient();
        }

        /// <summary>
        /// Posts a form-encoded password grant to the Token endpoint. On success, the access_token
        /// field is saved to settings and settings are refreshed. A non-success status returns
        /// false and leaves the saved token unchanged.
        /// </summary>
        public async Task<bool> Login(string userName, string password)
        {
            var formContent = new Dictionary<string, string>();
            formContent.Add("grant_type", "password");
            formContent.Add("username", userName);
            formContent.Add("password", password);
            var request = new HttpRequestMessage(HttpMethod.Post, $"{serviceUrl}/Token")
            {
                Content = new FormUrlEncodedContent(formContent)
            };

            using (var response = await exceptionTaskHandler.ExecuteInExceptionWrapper(async () => await client.SendAsync(request)))
            {
                if (!response.IsSuccessStatusCode)
                    return false;

                var result = await response.Content.ReadAsStringAsync();
                var obj = JObject.Parse(result);
                settings.Token = obj.Value<string>("access_token");
                settings.RefreshSettings();

                return true;
            }
        }

        /// <summary>
        /// Same token request for a fixed sharing account. It returns that account's access token,
        /// or an empty string on a non-success status, and does not store the token.
        /// </summary>
        public async Task<string> SharingLogin()
        {
            var formContent = new Dictionary<string, string>();
            formContent.Add("grant_type", "password");
            formContent.Add("username", "sharing_service@tracker-service.example");
            formContent.Add("password", "SHARING_SERVICE_PASSWORD");
            var request = new HttpRequestMessage(HttpMethod.Post, $"{serviceUrl}/Token")
            {
                Content = new FormUrlEncodedContent(formContent)
            };

            using (var response = await exceptionTaskHandler.ExecuteInExceptionWrapper(async () => await client.SendAsync(request)))
            {
                if (!response.IsSuccessStatusCode)
                    return string.Empty;

                var result = await response.Content.ReadAsStringAsync();
                var obj = JObject.Parse(result);
                return obj.Value<string>("access_token");
            }
        }

        /// <summary>
        /// Sends the track as JSON with the supplied bearer token and returns the raw response
        /// body. The retry callback repeats the whole Share call with the same model and token.
        /// </summary>
        public async Task<string> Share(TrackBindingModel model, string token)
        {
            var serializeObject = JsonConvert.SerializeObject(model);
            var data = new StringContent(serializeObject, Encoding.UTF8, "application/json");

            this.client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            using (var response = await exceptionTaskHandler.ExecuteInExceptionWrapper(async () =>
                await client.PostAsync($"{serviceUrl}/api/Track/ShareTrack", data)
                , async () => { await Share(model, token); }))
            {
                return await response.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// Posts the registration model as JSON and returns true only for a success status. This
        /// method sets no Authorization header itself.
        /// </summary>
        public async Task<bool> Register(RegisterBindingModel model)
        {
            var serializeObject = JsonConvert.SerializeObject(model);
            var data = new StringContent(serializeObject, Encoding.UTF8, "application/json");

            using (var response = await exceptionTaskHandler.ExecuteInExceptionWrapper(async () =>
                await client.PostAsync($"{serviceUrl}/api/Account/Register", data)))
            {
                if (!response.IsSuccessStatusCode)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Uploads the track as JSON under the saved settings token. The retry callback reruns
        /// Upload with the same model, which re-reads settings.Token.
        /// </summary>
        public async Task<bool> Upload(TrackBindingModel model)
        {
            var serializeObject = JsonConvert.SerializeObject(model);
            var data = new StringContent(serializeObject, Encoding.UTF8, "application/json");

            this.client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", settings.Token);

            using (var response = await exceptionTaskHandler.ExecuteInExceptionWrapper(async () => 
                await client.PostAsync($"{serviceUrl}/api/Track/UploadTracks", data)
                , async () => { await Upload(model); }))
            {
                return response.IsSuccessStatusCode;
            }
        }

        /// <summary>
        /// Fetches the track list. It returns null on a non-success status, otherwise the
        /// deserialized JSON array. retryMethod is handed to the wrapper unchanged.
        /// </summary>
        public async Task<IEnumerable<TrackViewModel>> GetWorkouts(System.Action retryMethod)
        {
            this.client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", settings.Token);

            using (var response = await exceptionTaskHandler.ExecuteInExceptionWrapper(async () =>
                await client.GetAsync($"{serviceUrl}/api/Track"), retryMethod))
            {
                if (!response.IsSuccessStatusCode)
                    return null;

                var result = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<IEnumerable<TrackViewModel>>(result);                
            }
        }

        /// <summary>
        /// Gets one track by id; for example, id 42 requests api/Track/42. Returns null when the
        /// status is not successful.
        /// </summary>
        public async Task<TrackViewModel> GetWorkout(int id)
        {
            this.client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", settings.Token);
            using (var response = await exceptionTaskHandler.ExecuteInExceptionWrapper(async () => await client.GetAsync($"{serviceUrl}/api/Track/{id}")))
            {
                if (!response.IsSuccessStatusCode)
                    return null;

                var result = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<TrackViewModel>(result);
            }
        }

        /// <summary>
        /// Deletes the track with this id on the server; true only for a success status.
        /// </summary>
        public async Task<bool> DeleteWorkout(int id)
        {
            this.client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", settings.Token);
            using (var response = await exceptionTaskHandler.ExecuteInExceptionWrapper(async () => await client.DeleteAsync($"{serviceUrl}/api/Track/{id}")))
            {
                return response.IsSuccessStatusCode;
            }
        }

        /// <summary>
        /// Passes no retry callback and hands showErrorMessage to the wrapper as its third
        /// argument. Returns null on a non-success status.
        /// </summary>
        public async Task<AccountInfoViewModel> GetAccountInfo(bool showErrorMessage)
        {
            this.client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", settings.Token);

            using (var response = await exceptionTaskHandler.ExecuteInExceptionWrapper(async () =>
                await client.GetAsync($"{serviceUrl}/api/Account/AccountInfo"), null, showErrorMessage))
            {
                if (!response.IsSuccessStatusCode)
                    return null;

                var result = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<AccountInfoViewModel>(result);
            }
        }

        public async Task Logout()
        {
            // Posts an empty body under the current token. The response is disposed unread, and
            // settings.Token is left as it is.
            this.client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", settings.Token);

            using (var response = await exceptionTaskHandler.ExecuteInExceptionWrapper(async () =>
                await client.PostAsync($"{serviceUrl}/api/Account/Logout", null)))
            {
            }
        }
    }
}
