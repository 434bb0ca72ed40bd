using System;
using System.Net;
using System.IO;
using System.Xml.Linq;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Serves as an abstract base class for service sources (web map services or web feature services).
	/// </summary>
	public abstract class ServiceSource : RasterSource
	{
		/// <summary>
		/// Event that is raised when the request is sent to the service.
		/// </summary>
		public event EventHandler<SendingWebRequestEventArgs> SendingRequest;

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceSource"/> class.
		/// </summary>
		protected ServiceSource() : base()
		{
			Verb = "GET";
			RetryCount = 4;
			Timeout = TimeSpan.FromSeconds(4);
		}

		/// <summary>
		/// Gets or sets the verb used in sending a query.
		/// </summary>
		/// <value>
		/// The verb.
		/// </value>
		public string Verb { get; set; }

		/// <summary>
		/// Gets or sets the retry count.
		/// </summary>
		/// <value>
		/// The retry count.
		/// </value>
		public int RetryCount { get; set; }

		/// <summary>
		/// Gets or sets the timeout value.
		/// </summary>
		/// <value>
		/// The timeout.
		/// </value>
		public TimeSpan Timeout { get; set; }

		/// <summary>
		/// Gets or sets the credentials used in establishing a connection.
		/// </summary>
		/// <value>
		/// The credentials.
		/// </value>
		public ICredentials Credentials { get; set; }

		/// <summary>
		/// Gets or sets the proxy used in establishing a connection.
		/// </summary>
		/// <value>
		/// The proxy.
		/// </value>
		public IWebProxy Proxy { get; set; }

		/// <summary>
		/// Returns the response stream on success. Otherwise Stream is null and Error holds the
		/// last WebException, or stays null if a handler cancelled before any failure.
		/// </summary>
		protected StreamResult GetStreamFormUri(Uri uri)
		{
			StreamResult result = new StreamResult();
			WebException webException = null;
			int retryCount = RetryCount;
			do
			{
				try
				{
					retryCount--;
					var request = WebRequest.Create(uri) as HttpWebRequest;
					request.Method = Verb;
					request.Credentials = Credentials;
					// A handler may change or replace the request; a cancelled event, or no request,
					// ends the loop without an attempt.
					SendingWebRequestEventArgs e = new SendingWebRequestEventArgs(request);
					OnSendingRequest(e);
					if (e.Cancel || e.Request == null)
					{
						break;
					}
					// This blocks on the asynchronous call, so the calling thread is held for the
					// whole request.
					result.Stream = e.Request.GetResponseAsync().GetAwaiter().GetResult().GetResponseStream();
				}
				catch (WebException ex)
				{
					webException = ex;
					// A timed-out attempt uses two from the count, so the default of 4 allows two
					// attempts in all.
					if (ex.Status == WebExceptionStatus.Timeout)
					{
						retryCount--;
						continue;
					}
				}
				// Success, or any WebException other than a timeout, ends the loop without
				// retrying. Other exception types reach the caller.
				break;
			} while (retryCount > 0);
			if (result.Stream == null)
				result.Error = webException;
			return result;
		}

		protected static void WriteStream(Stream sourceStream, Stream targetStream)
		{
			// Copies in 10 KB chunks from the current positions until Read returns 0. Neither
			// stream is rewound, flushed or closed here.
			byte[] buffer = new byte[10 * 1024];
			int bytesRead = 0;
			do
			{
				bytesRead = sourceStream.Read(buffer, 0, buffer.Length);
				targetStream.Write(buffer, 0, bytesRead);
			} while (bytesRead > 0);
		}

		protected virtual void OnSendingRequest(SendingWebRequestEventArgs e)
		{
			// Copying the delegate means a handler removed on another thread between the check and
			// the call cannot cause a null reference.
			var handler = SendingRequest;
			if (handler != null)
				handler(this, e);
		}

		public override void LoadFromXml(XElement state)
		{
			base.LoadFromXml(state);
			Verb = state.ReadText("Verb");
			RetryCount = state.ReadInt("RetryCount");
			Timeout = state.ReadTimeSpan("Timeout");
			Proxy = state.ReadObjectWithBinaryFormatter<IWebProxy>("Proxy");
			Credentials = state.ReadObjectWithBinaryFormatter<ICredentials>("Credentials");
		}

		/// <summary>
		/// Element names must match those read in LoadFromXml.
		/// </summary>
		public override XElement SaveAsXml()
		{
			XElement state = base.SaveAsXml();
			state.AppendText("Verb", Verb);
			state.AppendInt("RetryCount", RetryCount);
			state.AppendTimeSpan("Timeout", Timeout);
			state.AppendObjectWithBinaryFormatter("Proxy", Proxy);
			state.AppendObjectWithBinaryFormatter("Credentials", Credentials);
			return state;
		}

		public struct StreamResult
		{
			public Stream Stream { get; set; }
			public Exception Error { get; set; }
		}
	}
}
