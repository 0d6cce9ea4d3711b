/*
 * Uploads a GPX workout to a remote site in two chained asynchronous HTTP POSTs: a login form
 * built from the stored username and password, then a multipart upload of the file and workout
 * type. Both requests share one CookieContainer created per upload, so cookies set by the login
 * response go with the upload. Each callback starts the next step, and the outcome is reported
 * only through SportypalHelperStatusChanged. Staying on the login or upload address counts as an
 * error, and any exception along the chain reports InternetError.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using TrackerApp.Interfaces;

namespace TrackerApp.Core
{
    public class SportypalHelper
    {
        #region Private Fields
        /// <summary>
        /// When set, the SPORTYPAL_URL environment variable replaces the built-in base address for
        /// both endpoints; these full strings are later compared with response addresses, so they
        /// must match what the server reports exactly.
        /// </summary>
        private readonly string sportypalLoginURL = (Environment.GetEnvironmentVariable("SPORTYPAL_URL") ?? "https://sportypal.com") + "/Login";
        private readonly string sportypalUploadURL = (Environment.GetEnvironmentVariable("SPORTYPAL_URL") ?? "https://sportypal.com") + "/Upload/Manual";

        private CookieContainer cookieContainer;
        private string boundary;
        private byte[] data;
        private WorkoutType workoutType;
        private ISettings settings;
        #endregion

        #region Public Delegate
        public delegate void SportypalHelperStatus(object sender, UploadResultType e);
        #endregion

        #region Public Event Handler
        public event SportypalHelperStatus SportypalHelperStatusChanged;
        #endregion

        #region Public Method Region
        public UploadResultType Result { get; internal set; }

        public SportypalHelper(ISettings settings)
        {
            // Fixed per instance from the clock ticks and reused in the Content-Type header and in
            // every part of both request bodies, so it must not change between those writes.
            boundary = "----------" + DateTime.Now.Ticks.ToString();
            this.settings = settings;
            Result = UploadResultType.NA;
        }               

        public void UploadWorkout(byte[] workoutGPXdata, WorkoutType workoutType)
        {
            data = workoutGPXdata;
            this.workoutType = workoutType;

            // A new container per call drops cookies from any earlier upload; the login and upload
            // requests below must share this instance for the session to carry over.
            this.cookieContainer = new CookieContainer();
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(new Uri(sportypalLoginURL));
                request.Method = "POST";
                request.CookieContainer = cookieContainer;
                request.ContentType = string.Format("multipart/form-data; boundary={0}", boundary);

                // Only queues the stream request; the method returns before anything is sent, and
                // the chain continues in GetRequestStreamCallbackLogin.
                request.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallbackLogin), request);
            }
            catch
            {
                ChangeStatus(UploadResultType.InternetError);
            }
        }
        #endregion

        private void GetRequestStreamCallbackLogin(IAsyncResult asynchronousResult)
        {
            try
            {
                var request = (HttpWebRequest)asynchronousResult.AsyncState;
                Stream postStream = request.EndGetRequestStream(asynchronousResult);
                Dictionary<string, object> dataDictionary = new Dictionary<string, object>
                {
                    { "Email", settings.Username },
                    {"Password", settings.Password }
                };

                writeMultipartObject(postStream, dataDictionary);
                postStream.Close();

                request.BeginGetResponse(new AsyncCallback(GetResponseCallbackLogin), request);
            }
            catch
            {
                ChangeStatus(UploadResultType.InternetError);
            }
        }

        private void GetResponseCallbackLogin(IAsyncResult asynchronousResult)
        {
            try
            {
                var request = (HttpWebRequest)asynchronousResult.AsyncState;

                HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);

                // If the login POST ends on the login address itself, the attempt is reported as
                // LoginError; ending on any other address, such as after a redirect, is taken as a
                // successful login.
                if (response.ResponseUri.OriginalString == sportypalLoginURL)
                {
                    response.Close();
                    ChangeStatus(UploadResultType.LoginError);
                    return;
                }

                var streamResponse = response.GetResponseStream();
                StreamReader streamReader = new StreamReader(streamResponse);

                streamResponse.Close();
                streamReader.Close();

                response.Close();


                // Reuses cookieContainer and boundary from the login step, so cookies received at
                // login are sent with the upload.
                var requestWorkout = (HttpWebRequest)WebRequest.Create(new Uri(sportypalUploadURL));
                requestWorkout.Method = "POST";
                requestWorkout.CookieContainer = cookieContainer;
                requestWorkout.ContentType = string.Format("multipart/form-data; boundary={0}", boundary);

                requestWorkout.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallback), requestWorkout);
            }
            catch
            {
                ChangeStatus(UploadResultType.InternetError);
            }
        }

        private void GetRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                var request = (HttpWebRequest)asynchronousResult.AsyncState;
                Stream postStream = request.EndGetRequestStream(asynchronousResult);
                Dictionary<string, object> dataDictionary = new Dictionary<string, object>
                {
                    { "gpx_file", data },
                    {"workout_type", ((int)workoutType+1).ToString() }
                };

                writeMultipartObject(postStream, dataDictionary);
                postStream.Close();

                request.BeginGetResponse(new AsyncCallback(GetResponseCallback), request);
            }
            catch
            {
                ChangeStatus(UploadResultType.InternetError);
            }
        }

        private void GetResponseCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                var request = (HttpWebRequest)asynchronousResult.AsyncState;

                HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);

                // Same rule as the login check: ending on the upload address is reported as
                // WorkoutError, any other final address leads to UploadSuccess below.
                if (response.ResponseUri.OriginalString == sportypalUploadURL)
                {
                    response.Close();
                    ChangeStatus(UploadResultType.WorkoutError);
                    return;
                }

                var streamResponse = response.GetResponseStream();
                StreamReader streamReader = new StreamReader(streamResponse);

                streamResponse.Close();
                streamReader.Close();

                response.Close();
            }
            catch
            {
                ChangeStatus(UploadResultType.InternetError);
                return;
            }

            ChangeStatus(UploadResultType.UploadSuccess);
        }


        void writeMultipartObject(Stream stream, object data)
        {
            // The writer is flushed but not disposed, so the request stream stays open for the
            // caller to close.
            StreamWriter writer = new StreamWriter(stream);

            if (data != null)
            {
                var dictionary = data as Dictionary<string, object>;
                foreach (var entry in dictionary)
                {
                    WriteEntry(writer, entry.Key, entry.Value);
                }
            }

            // Closing delimiter: with boundary B the body ends with the line --B-- after all
            // parts.
            writer.Write("--");
            writer.Write(boundary);
            writer.WriteLine("--");
            writer.Flush();
        }

        void WriteEntry(StreamWriter writer, string key, object value)
        {
            // A null value produces no part at all, so that field is left out of the form.
            if (value != null)
            {
                writer.Write("--");
                writer.WriteLine(boundary);
                if (value is byte[])
                {
                    var bytes = value as byte[];
                    writer.WriteLine("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"", key, "workout.gpx");
                    writer.WriteLine("Content-Type: application/octet-stream");
                    writer.WriteLine("Content-Length: " + bytes.Length);
                    writer.WriteLine();
                    // Header text is flushed before the raw bytes go to BaseStream directly;
                    // otherwise the buffered text would land after the file content.
                    writer.Flush();

                    Stream stream = writer.BaseStream;
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();
                    writer.WriteLine();
                }
                else
                {
                    writer.WriteLine("Content-Disposition: form-data; name=\"{0}\"", key);
                    writer.WriteLine();
                    writer.WriteLine(value.ToString());
                }
            }
        }

        void ChangeStatus(UploadResultType e)
        {
            // With no subscriber the status is dropped; handlers may run on the thread that
            // completed the request rather than the one that called UploadWorkout.
            if (SportypalHelperStatusChanged != null)
            {
                SportypalHelperStatusChanged?.Invoke(this, e);
            }
        }
    }
}
