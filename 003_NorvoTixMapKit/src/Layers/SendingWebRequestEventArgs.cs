using System.ComponentModel;
using System.Net;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Provides data for a cancellable event for an imminent web request.
    /// </summary>
    public class SendingWebRequestEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Handlers may replace this request or set Cancel, inherited from CancelEventArgs, to stop
        /// it being sent.
        /// </summary>
        WebRequest request;
        /// <summary>
        /// Initializes a new instance of the SendingWebRequestEventArgs class. 
        /// </summary>
        /// <param name="request">The WebRequest object which will be send.</param>
        public SendingWebRequestEventArgs(WebRequest request)
            : base()
        {
            this.request = request;
        }

        /// <summary>
        /// Gets or sets the request object to send.
        /// </summary>
        public WebRequest Request
        {
            get
            {
                return request;
            }
            set
            {
                request = value;
            }
        }
    }
}
