namespace NorvoTix.MapKit.Wpf
{
    using NorvoTix.MapKit.Shared;
    using NorvoTix.MapKit.Utilities;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml.Linq;

    /// <summary>
    /// ManipulationBehavior is used to manipulate the map when user interactive with the map.
    /// </summary>
    public abstract class ManipulationBehavior : IKey, IStorable
    {
        /// <summary>
        /// Starts at 96 and is never changed in this class, so subclasses reading DotsPerInch
        /// always get 96.
        /// </summary>
        private double dotsPerInch;
        private SingleTileContainer manipulationTile;
        private FrameworkElement container;
        private bool isEnabled;
        private string key;
        private Controls.MapInfo mapInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="ManipulationBehavior"/> class.
        /// </summary>
        protected ManipulationBehavior()
        {
            dotsPerInch = 96;

            // A fresh GUID keeps every new behavior's key distinct until a caller assigns Name,
            // because the collection finds behaviors by this key.
            key = Guid.NewGuid().ToString();
            // The overlay is a Canvas, and Draw relies on that because it casts Container back to
            // Canvas.
            container = new Canvas();
            this.IsEnabled = true;
            // The overlay lets hit tests pass through, so mouse and touch input reaches the map
            // underneath and is handed to the On* handlers instead.
            this.container.IsHitTestVisible = false;

            this.manipulationTile = new SingleTileContainer();

            (this.container as Canvas).Children.Add(this.manipulationTile);
        }

        /// <summary>
        /// Gets a container which contains all controls for manipulation.
        /// </summary>
        public virtual FrameworkElement Container { get { return this.container; } }
        /// <summary>
        /// Gets a control which contains drawing for manipulation.
        /// </summary>
        protected SingleTileContainer ManipulationTile { get { return this.manipulationTile; } }

        /// <summary>
        /// Gets screen DPI.
        /// </summary>
        protected double DotsPerInch { get { return this.dotsPerInch; } }
        /// <summary>
        /// Gets Map information.
        /// </summary>
        protected Controls.MapInfo MapInfo { get { return this.mapInfo; } }

        /// <summary>
        /// Gets or sets the name of manipulation behavior.
        /// </summary>
        public string Name
        {
            // Name and the collection key are the same field, so renaming a behavior after it has
            // been added changes the key it is looked up by.
            get { return this.key; }
            set { this.key = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the manipulation behavior is activated or not.
        /// </summary>
        public bool IsEnabled
        {
            get { return this.isEnabled; }
            set { this.isEnabled = value; }
        }

        /// <summary>
        /// Handles MapKeyDown event.
        /// </summary>
        /// <param name="e">Event data</param>
        /// <returns>ManipulationBehaviorResult</returns>
        public virtual ManipulationBehaviorResult OnMapKeyDown(MapKeyDownEventArgs e)
        {
            // Each default handler returns a result with Handled and NeedToRefresh false and no
            // viewport, so events a subclass does not override leave the map unchanged.
            return new ManipulationBehaviorResult();
        }

        /// <summary>
        /// Handles MapDoubleClick event.
        /// </summary>
        /// <param name="e">Event data</param>
        /// <returns>ManipulationBehaviorResult</returns>
        public virtual ManipulationBehaviorResult OnMapDoubleClick(MapDoubleClickEventArgs e)
        {
            return new ManipulationBehaviorResult();
        }

        /// <summary>
        /// Handles MapClick event.
        /// </summary>
        /// <param name="e">Event data</param>
        /// <returns>ManipulationBehaviorResult</returns>
        public virtual ManipulationBehaviorResult OnMapClick(MapClickEventArgs e)
        {
            return new ManipulationBehaviorResult();
        }

        /// <summary>
        /// Handles MapMouseMove event.
        /// </summary>
        /// <param name="e">Event data</param>
        /// <returns>ManipulationBehaviorResult</returns>
        public virtual ManipulationBehaviorResult OnMapMouseMove(MapMouseMoveEventArgs e)
        {
            return new ManipulationBehaviorResult();
        }

        /// <summary>
        /// Handles MapMouseDown event.
        /// </summary>
        /// <param name="e">Event data</param>
        /// <returns>ManipulationBehaviorResult</returns>
        public virtual ManipulationBehaviorResult OnMapMouseDown(MapMouseDownEventArgs e)
        {
            return new ManipulationBehaviorResult();
        }

        /// <summary>
        /// Handles MapMouseUp event.
        /// </summary>
        /// <param name="e">Event data</param>
        /// <returns>ManipulationBehaviorResult</returns>
        public virtual ManipulationBehaviorResult OnMapMouseUp(MapMouseUpEventArgs e)
        {
            return new ManipulationBehaviorResult();
        }

        /// <summary>
        /// Handles MapMouseWheel event.
        /// </summary>
        /// <param name="e">Event data</param>
        /// <returns>ManipulationBehaviorResult</returns>
        public virtual ManipulationBehaviorResult OnMapMouseWheel(MapMouseWheelEventArgs e)
        {
            return new ManipulationBehaviorResult();
        }

        /// <summary>
        /// Handles MapDeltaCompleted event.
        /// </summary>
        /// <param name="e">Event data</param>
        /// <returns>ManipulationBehaviorResult</returns>
        public virtual ManipulationBehaviorResult OnMapDeltaCompleted(MapDeltaCompletedEventArgs e)
        {
            return new ManipulationBehaviorResult();
        }

        /// <summary>
        /// Refresh the map.
        /// </summary>
        public void Refresh()
        {
            // With an invalid licence, an expired subscription or an expired trial, the full
            // refresh is skipped and the overlay is not redrawn.
            var r = ValidatorHelper.ValidateLicense();
            if (r.Status == LicenseStatus.InvalidLicense || r.Status == LicenseStatus.SubscriptionExpired || r.Status == LicenseStatus.TrialExpired)
            {
                return;
            }

            Refresh(Controls.RefreshType.Redraw);
        }

        /// <summary>
        /// Refresh the map.
        /// </summary>
        /// <param name="refreshType">Refresh type</param>
        public virtual void Refresh(Controls.RefreshType refreshType)
        {
            // Does nothing until Draw has supplied map information, so a refresh before the first
            // draw is ignored.
            if (this.mapInfo == null)
            {
                return;
            }

            if (refreshType == Controls.RefreshType.Redraw)
            {
                // A full refresh redraws the tile for the current map and then lets the subclass
                // draw; any other type only moves the existing drawing.
                this.manipulationTile.Update(this.mapInfo);
                RefreshCore();
            }
            else
            {
                this.manipulationTile.Reposition(this.mapInfo);
            }
        }

        /// <summary>
        /// Draw the manipulation behaviors.
        /// </summary>
        /// <param name="mapInfo">Indicating which map will be drawn on</param>
        public void Draw(Controls.MapInfo mapInfo)
        {
            var canvas = this.container as Canvas;
            // The map information is stored before the licence check, so later Refresh calls can
            // still use it after the tile has been removed.
            this.mapInfo = mapInfo;

            var data = ValidatorHelper.ValidateLicense();
            if (data.Status == LicenseStatus.InvalidLicense || data.Status == LicenseStatus.SubscriptionExpired || data.Status == LicenseStatus.TrialExpired)
            {
                // With an invalid licence, an expired subscription or an expired trial, the tile
                // is taken off the overlay, so nothing is shown even if a refresh runs later.
                canvas.Children.Remove(this.manipulationTile);
                return;
            }

            // The check avoids adding the tile twice when Draw is called again or after an earlier
            // removal.
            if (!canvas.Children.Contains(this.manipulationTile))
            {
                canvas.Children.Add(this.manipulationTile);
            }

            // Draw only repositions the existing drawing; RefreshCore runs only on a full refresh.
            Refresh(Controls.RefreshType.Reposition);
        }

        /// <summary>
        /// Refresh the map.
        /// </summary>
        protected virtual void RefreshCore()
        {
        }

        string IKey.GetKey()
        {
            return Name;
        }

        /// <summary>
        /// Load state in the xml.
        /// </summary>
        /// <param name="state">State in the xml</param>
        public virtual void LoadFromXml(XElement state)
        {
            // Name is read before IsEnabled, and loading replaces the key, so a stored name must
            // stay unique within the collection that holds this behavior.
            this.Name = StorageHelper.ReadText(state, "Name");
            this.IsEnabled = StorageHelper.ReadBoolean(state, "IsEnabled");
        }

        /// <summary>
        /// Save state as the xml.
        /// </summary>
        /// <returns>State in the xml</returns>
        public virtual XElement SaveAsXml()
        {
            // Subclasses that override this should extend the returned element so that LoadFromXml
            // can read Name and IsEnabled back.
            var el = StorageHelper.CreateObjectRoot(this, "ManipulationBehavior");
            StorageHelper.AppendText(el, "Name", this.Name);
            StorageHelper.AppendBoolean(el, "IsEnabled", this.IsEnabled);
            return el;
        }
    }
}
