using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace System.Resources
{
    /// <summary>
    /// Reads embedded resources straight from the assembly, so the ResourceManager and culture
    /// arguments are ignored.
    /// </summary>
    internal static class ResourceManagerEx
    {
        /// <summary>
        /// Returns the content of the specified embedded resource as bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object GetObject(this ResourceManager resManager, string name, CultureInfo culture)
        {
            // notice: you should configure the file as 'Embeded Resource' 
            // for this method working correctly.
            var assembly = typeof(ResourceManagerEx).GetTypeInfo().Assembly;
            // Returns null if no resource has that name, and then the next line throws.
            var stream = assembly.GetManifestResourceStream($"NorvoTix.MapKit.Resources.{name}");
            // Rewinds to the start when the stream supports it.
            if (stream.CanSeek)
                stream.Seek(0, SeekOrigin.Begin);
            var bytes = new byte[stream.Length];
            // A single Read call, whose return count is not checked.
            stream.Read(bytes, 0, bytes.Length);
            return bytes;
        }
    }
}
