using NorvoTix.MapKit.Layers;
using System;
using System.Net;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// This class is the base class for layers whose images come from a web service.
    /// </summary>
    public abstract class ServiceLayer : RasterLayer
    {
        private ServiceSource serviceSource;

        /// <summary>
        /// The same instance is kept both as Source and as the typed serviceSource, so the settings
        /// below act on the source that draws.
        /// </summary>
        protected ServiceLayer(ServiceSource serviceSource)
        {
            Source = this.serviceSource = serviceSource;
        }

        /// <summary>
        /// Occurs when sending a request to the web service.
        /// </summary>
        public event EventHandler<SendingWebRequestEventArgs> SendingRequest
        {
            // Handlers are attached straight to the current serviceSource; after it is replaced
            // they stay on the old instance.
            add { serviceSource.SendingRequest += value; }
            remove { serviceSource.SendingRequest -= value; }
        }

        /// <summary>
        /// Gets or sets the retry count.
        /// </summary>
        /// <value>
        /// The retry count.
        /// </value>
        public int RetryCount
        {
            get { return serviceSource.RetryCount; }
            set
            {
                // The assignment is skipped when the value is unchanged, so the source's setter
                // does not run for a no-op.
                if (serviceSource.RetryCount != value)
                {
                    serviceSource.RetryCount = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the timeout option of the Http request.
        /// </summary>
        /// <value>
        /// The timeout option.
        /// </value>
        public TimeSpan Timeout
        {
            get { return serviceSource.Timeout; }
            set
            {
                if (serviceSource.Timeout != value)
                {
                    serviceSource.Timeout = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the web credentials to access the web service.
        /// </summary>
        /// <value>
        /// The credentials.
        /// </value>
        public ICredentials Credentials
        {
            get { return serviceSource.Credentials; }
            set
            {
                // Compared by reference, so an equal but distinct credentials object is still
                // assigned.
                if (serviceSource.Credentials != value)
                {
                    serviceSource.Credentials = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the web proxy to be used.
        /// </summary>
        /// <value>
        /// The proxy.
        /// </value>
        public IWebProxy Proxy
        {
            get { return serviceSource.Proxy; }
            set
            {
                if (serviceSource.Proxy != value)
                {
                    serviceSource.Proxy = value;
                }
            }
        }

        public override GeoBound GetBound()
        {
            // Reads the bound through serviceSource, which opens it on demand.
            return serviceSource.GetBound();
        }

        /// <summary>
        /// Initializes an object using the state parameter.
        /// </summary>
        /// <param name="state">The state that contains information used to initialize the object.</param>
        public override void LoadFromXml(XElement state)
        {
            // The base call restores Source from "Source", and serviceSource is then taken from it,
            // falling back to its own "ServiceSource" element, so both fields point to one instance.
            base.LoadFromXml(state);
            serviceSource = Source as ServiceSource ?? StorageHelper.ReadStorable<ServiceSource>(state, "ServiceSource");
            if (Source != serviceSource)
            {
                Source = serviceSource;
            }
        }

        /// <summary>
        /// Saves the references as a state object.
        /// </summary>
        /// <returns>XElement.</returns>
        public override XElement SaveAsXml()
        {
            XElement root = base.SaveAsXml();
            // The service source is written to its own element as well as under "Source" by the
            // base class.
            StorageHelper.AppendStorable(root, "ServiceSource", serviceSource);

            return root;
        }
    }
}
