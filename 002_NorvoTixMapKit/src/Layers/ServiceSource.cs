using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Provide the default implemenation and support for service sources.
    /// </summary>
    public abstract class ServiceSource : RasterSource
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        protected ServiceSource()
        {
            this.Verb = "GET";
            this.RetryCount = 4;
            this.Timeout = TimeSpan.FromSeconds(4);
        }

        #region Public Properties
        /// <summary>
        /// Gets or sets the method to request.
        /// </summary>
        /// <remarks>
        /// This property actually specifies the HTTP verb that will be used in a Request-Line.
        /// </remarks>
        public string Verb { get; set; }
        
        /// <summary>
        /// Re-attempt if failed.
        /// </summary>
        public int RetryCount { get; set; }
        
        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        public TimeSpan Timeout { get; set; }

        /// <summary>
        /// Authentication information the <see cref="RasterSource"/> uses when it connects to data source.
        /// </summary>
        public ICredentials Credentials { get; set; }

        /// <summary>
        /// Gets or sets information required to connect through a proxy server.
        /// </summary>
        public IWebProxy Proxy { get; set; }
        #endregion

        #region Public Events
        /// <summary>
        /// Occurs before connections.
        /// </summary>
        public event EventHandler<SendingWebRequestEventArgs> SendingRequest;
        #endregion

        #region Protected Methods
        /// <summary>
        /// Gets the response stream from the specified uri.
        /// </summary>
        /// <param name="uri">Access uri.</param>
        /// <returns><see cref="StreamResult"/> instance.</returns>
        protected StreamResult GetStreamFormUri(Uri uri)
        {
            StreamResult result = new StreamResult();

            WebException exception = null;
            // The counter is decremented before each attempt and again after a timeout, so a
            // timeout uses up two attempts; with the default of 4, at most two timed-out attempts
            // happen before the loop ends. A RetryCount of zero or less still makes exactly one
            // attempt, since the condition is checked only after the body.
            int retryCount = this.RetryCount;
            do
            {
                try
                {
                    retryCount--;
                    var request = WebRequest.Create(uri) as HttpWebRequest;
                    // The method is taken from Verb; a handler of
                    // SendingRequest can still replace or alter the request.
                    request.Method = this.Verb;
                    request.Credentials = this.Credentials;
                    SendingWebRequestEventArgs e = new SendingWebRequestEventArgs(request);
                    OnSendingRequest(e);
                    // A cancelled event, or a handler that sets Request to null, ends the loop
                    // without any attempt and without an error, so the result holds neither a
                    // stream nor an exception.
                    if (e.Cancel || e.Request == null)
                    {
                        break;
                    } 
                    // On Win8.1, System.Net.HttpWebRequest.Timeout does not exist.
                    var response = e.Request.GetResponseAsync().GetAwaiter().GetResult();
                    result.Stream = response.GetResponseStream();
                }
                catch (WebException ex)
                {
                    exception = ex;
                    // Only timeouts are retried; any other WebException falls through to the break
                    // and is reported at once. Exceptions other than WebException are not caught
                    // and propagate to the caller.
                    if (ex.Status == WebExceptionStatus.Timeout)
                    {
                        retryCount--;
                        continue;
                    }
                }
                break;
            }
            while (retryCount > 0);
            // Error is set only when no stream was obtained, so an earlier timeout followed by a
            // success leaves Error null.
            if (result.Stream == null)
                result.Error = exception;
            return result;
        }

        /// <summary>
        /// Writes sourceStream to another.
        /// </summary>
        /// <param name="sourceStream"><see cref="Stream"/> instance.</param>
        /// <param name="targetStream"><see cref="Stream"/> instance.</param>
        protected static void WriteStream(Stream sourceStream, Stream targetStream)
        {
            // The buffer size is set to 10KB.  
            var buff = new byte[10 * 1024];
            // The loop writes before testing, so the last pass writes zero bytes, which is
            // harmless; copying ends at the first zero-length read.
            int readCount = 0;
            do
            {
                readCount = sourceStream.Read(buff, 0, buff.Length);
                targetStream.Write(buff, 0, readCount);
            }
            while (readCount > 0);
        }

        /// <summary>
        /// Occurs before connection to the serivce with specified <see cref="Uri"/>.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnSendingRequest(SendingWebRequestEventArgs e)
        {
            this.SendingRequest?.Invoke(this, e);
        }
        #endregion

        #region IStorable Members

        /// <summary>
        /// Loads the state of this object from serialized state.
        /// </summary>
        /// <param name="state">An <see cref="XElement"/> that encapsulated data used to 
        /// restore state of an object.</param>
        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
            // Values are read in the same order they are written by SaveAsXml; keep both methods
            // in step when adding a setting.
            this.Verb = state.ReadValue("Verb");
            this.RetryCount = state.ReadInt("RetryCount"); 
            this.Timeout = state.ReadTimeSpan("Timeout"); 
            this.Proxy = state.Load<IWebProxy>("Proxy");
            this.Credentials = state.Load<ICredentials>("Credentials");
        }

        /// <summary>
        /// <see cref="SaveAsXml"/>
        /// </summary>
        /// <returns></returns>
        public override XElement SaveAsXml()
        {
            XElement xe = base.SaveAsXml();
            xe.Store("Verb", this.Verb);
            xe.Store("RetryCount", this.RetryCount);
            xe.Store("Timeout", this.Timeout);
            xe.Store("Proxy", this.Proxy);
            xe.Store("Credentials", this.Credentials);
            return xe;
        }

        #endregion

        #region Nested Types


        /// <summary>
        /// Identifies the data that comes from <see cref="HttpWebRequest"/> connection.
        /// </summary>
        public struct StreamResult
        {
            /// <summary>
            /// Get or set <see cref="System.IO.Stream"/> instance.
            /// </summary>
            public Stream Stream { get; set; }

            /// <summary>
            /// Get or set <see cref="Exception"/> instance.
            /// </summary>
            public Exception Error { get; set; }
        }
        #endregion
    }
}
