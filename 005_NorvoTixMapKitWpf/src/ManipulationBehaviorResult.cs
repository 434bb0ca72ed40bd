namespace NorvoTix.MapKit.Wpf
{
    using NorvoTix.MapKit.Controls;
    using System.Windows;

    /// <summary>
    /// ManipulationBehaviorResult includes the result of processing manipulation behaviors, 
    /// whether to refresh map or not, whether handled or not, to change map viewport or not.
    /// MapView will process these informations later.
    /// </summary>
    public class ManipulationBehaviorResult
    {
        /// <summary>
        /// Initializes a new instance of the<see cref="ManipulationBehaviorResult"/> class.
        /// </summary>
        public ManipulationBehaviorResult()
        {
            // The defaults mean "not handled, no refresh, no viewport change", and the map keeps
            // its current state unless a behavior sets otherwise.
            this.Handled = false;
            this.NeedToRefresh = false;
            // Null means the viewport stays as it is; a value asks the map to move to that
            // viewport.
            this.Viewport = null;
            // Null leaves the animation length to whoever applies the new viewport.
            this.ViewportAnimationDuration = null;
        }

        /// <summary>
        /// Gets or sets a value indicating whether behaviors have handled the event.
        /// </summary>
        public bool Handled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether behaviors need to refresh the map.
        /// </summary>
        public bool NeedToRefresh { get; set; }

        /// <summary>
        /// Gets or sets a new viewport await to zoom.
        /// </summary>
        public MapViewport? Viewport { get; set; }
        /// <summary>
        /// Gets or sets viewport change animation duration.
        /// </summary>
        public Duration? ViewportAnimationDuration { get; set; }
    }
}
