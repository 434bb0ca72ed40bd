/*
 * Contract for an index that can be enabled, opened and closed, and that reports whether it is
 * open or empty.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
    public interface IIndex {
        bool IsEnabled { get; set; }

        bool IsOpened { get; }

        bool IsEmpty { get; }

        void Open();

        void Close();
    }
}
