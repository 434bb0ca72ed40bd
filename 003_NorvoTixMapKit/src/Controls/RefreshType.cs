using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Controls {
    /// <summary>
    /// Reposition is 0, so an unset RefreshType means reposition without redrawing.
    /// </summary>
    public enum RefreshType : int {

        /// <summary>
        /// Reposition overlay without redrawing.
        /// </summary>
        Reposition = 0,

        /// <summary>
        /// Reposition and redraw overlay.
        /// </summary>
        Redraw = 1,       

        /// <summary>
        /// Reposition completed and append data to the overlay's render target.
        /// </summary>
        RepositeCompleted = 2      
    }
}
