namespace NorvoTix.MapKit.Wpf
{
    using NorvoTix.MapKit.Shared;

    /// <summary>
    /// ManipulationBehaviorCollection store manipulation behaviors which what you to use.
    /// </summary>
    public class ManipulationBehaviorCollection : KeyedCollection<ManipulationBehavior>
    {
        /// <summary>
        /// These keys double as the Name values of the built-in behaviors, and the typed properties
        /// below look them up by key.
        /// </summary>
        internal static readonly string ZoomBoxKey = "ZoomBox";
        internal static readonly string EditKey = "Edit";
        internal static readonly string TrackKey = "Track";
        internal static readonly string ViewportKey = "Viewport";

        /// <summary>
        /// Initializes a new instance of the <see cref="ManipulationBehaviorCollection"/> class.
        /// </summary>
        public ManipulationBehaviorCollection()
        {
            // All four built-in behaviors are present from construction, each under a fixed name
            // so the typed accessors can find it.
            this.Add(new ViewportBehavior() { Name = ViewportKey });
            this.Add(new TrackBehavior() { Name = TrackKey });
            this.Add(new EditBehavior() { Name = EditKey });
            this.Add(new ZoomBoxBehavior() { Name = ZoomBoxKey });
        }

        /// <summary>
        /// Gets ZoomBoxBehavior.
        /// </summary>
        public ZoomBoxBehavior ZoomBoxBehavior { get { return this[ZoomBoxKey] as ZoomBoxBehavior; } }
        /// <summary>
        /// Gets EditBehavior.
        /// </summary>
        public EditBehavior EditBehavior { get { return this[EditKey] as EditBehavior; } }
        /// <summary>
        /// Gets TrackBehavior.
        /// </summary>
        public TrackBehavior TrackBehavior { get { return this[TrackKey] as TrackBehavior; } }
        /// <summary>
        /// Gets ViewportBehavior
        /// </summary>
        public ViewportBehavior ViewportBehavior { get { return this[ViewportKey] as ViewportBehavior; } }
    }
}
