using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using NorvoTix.MapKit.Layers;

namespace NorvoTix.MapKit.Tests
{
    /// <summary>
    /// Runs stubs/TileServer on a free port of 127.0.0.1 while the tests of a class run, and stops it afterwards. The
    /// capabilities and metadata the sources cache under the temporary folder are cleared first, as they name the port.
    /// </summary>
    public sealed class TileServerFixture : IDisposable
    {
        private readonly Process process;

        public TileServerFixture()
        {
            foreach (string cache in new[] { "Wms", "Wmts", "BingMaps" })
            {
                string folder = Path.Combine(Path.GetTempPath(), "NorvoTix", cache);
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port;

            string server = typeof(TileServerFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "TileServer").Value;
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(server);
            start.ArgumentList.Add("--urls");
            start.ArgumentList.Add(Url);
            process = Process.Start(start);
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("Now listening on"))
            {
            }
            if (line == null)
            {
                throw new InvalidOperationException("The tile server stopped before it listened: " + server);
            }
            Task.Run(() => process.StandardOutput.ReadToEnd());
        }

        /// <summary>The server's address, e.g. http://127.0.0.1:40123.</summary>
        public string Url { get; }

        /// <summary>A SendingRequest handler that sends the request to the server, with its path and query.</summary>
        public void Aim(object sender, SendingWebRequestEventArgs e)
        {
            var uri = new Uri(Url);
            e.Request = WebRequest.Create(new UriBuilder(e.Request.RequestUri) { Scheme = uri.Scheme, Host = uri.Host, Port = uri.Port }.Uri);
        }

        public void Dispose()
        {
            process.Kill(true);
            process.WaitForExit();
            process.Dispose();
        }
    }
}
