namespace NorvoTix.MapKit.WinForms
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using NorvoTix.MapKit.Geometries;
    using NorvoTix.MapKit.Utilities;

    /// <summary>
    /// This file contains all the mouse events rasied by MapControl on the screen.<br/>
    /// All application can register their events MapMouseDown, MapMouseUp,MapMouseMove,MapClick,
    /// MapDoubleClick,MapMouseWheel and MapKeyDown.
    /// </summary>
    internal class EventManager : IDisposable
    {
        #region Fields

        /// <summary>
        /// DragThreshold is the threshold length on two axis that could be raised 
        /// to identify it as an intentional MouseDrag event.
        /// </summary>
        private static readonly double DragThreshold = 5;

        /// <summary>
        /// The mouse down event from MapControl
        /// </summary>
        public event EventHandler<MapMouseEventArgs> MapMouseDown;

        /// <summary>
        /// The mouse up event from MapControl
        /// </summary>
        public event EventHandler<MapMouseEventArgs> MapMouseUp;

        /// <summary>
        /// The mouse move event from MapControl
        /// </summary>
        public event EventHandler<MapMouseEventArgs> MapMouseMove;

        /// <summary>
        /// The click event from MapControl
        /// </summary>
        public event EventHandler<MapMouseEventArgs> MapClick;

        /// <summary>
        /// The double click event from MapControl
        /// </summary>
        public event EventHandler<MapMouseEventArgs> MapDoubleClick;

        /// <summary>
        /// The mouse wheel event from MapControl
        /// </summary>
        public event EventHandler<MapMouseEventArgs> MapMouseWheel;

        /// <summary>
        /// The key down event from MapControl
        /// </summary>
        public event EventHandler<MapKeyDownEventArgs> MapKeyDown;

        /// <summary>
        /// The flag identifies mouse click.
        /// </summary>
        private bool isClicked;
        
        /// <summary>
        /// Tells wether the pop event should be rasied.
        /// </summary>
        private bool preventPopup;

        /// <summary>
        /// Stores the current mouse location on the screen.
        /// </summary>
        private Point currentMousePoint;

        /// <summary>
        /// Stores the instanceof MapControl
        /// </summary>
        private MapControl mapControl;

        /// <summary>
        /// Timer is the tick to distinguish the drag event.
        /// </summary>
        private Timer tempDispatcherTimer;

        #endregion

        #region Construtor

        /// <summary>
        /// Constructor
        /// </summary>
        public EventManager()
        {
            tempDispatcherTimer = InitializeTimer(); 
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Register all the mouse events of <see cref="MapControl"/>
        /// </summary>
        /// <param name="control">Instance of MapControl</param>
        public void RegisterEvents(MapControl control)
        {
            // Handlers are added but never removed, so calling this twice on one control raises
            // every event twice. Every path that converts coordinates needs mapControl set, so
            // this must run before any input arrives.
            mapControl = control;
            mapControl.MouseDown += OnMouseDown;
            mapControl.MouseMove += OnMouseMove;
            mapControl.MouseUp += OnMouseUp;
            mapControl.MouseWheel += OnMouseWheel;
            mapControl.KeyDown += MapControl_KeyDown;
        }

        /// <summary>
        /// Handels all the key down event on mapcontrol
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Key down event args</param>
        private void MapControl_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyData carries the key together with its modifier flags.
            MapKeyDownEventArgs args = new MapKeyDownEventArgs(e.KeyData);
            OnMapKeyDown(args);
        }
        
        #endregion

        /// <summary>
        /// Handels the mouse wheel event of MapControl
        /// </summary>
        /// <param name="sender">MapControl instance</param>
        /// <param name="e">Mouse event args</param>
        private void OnMouseWheel(object sender, MouseEventArgs e)
        {
            Point mousePoint = e.Location;
            ScreenCoordinateF screenPosition = new ScreenCoordinateF(mousePoint.X, mousePoint.Y);
            // The wheel is not tied to the click timer. It goes straight through with the wheel
            // delta.
            MapMouseEventArgs mapArgs = new MapMouseEventArgs(screenPosition, this.ConvertToWorldCoordinate(screenPosition), e.Button, e.Delta);
            this.OnMapMouseWheel(mapArgs);
        }

        /// <summary>
        ///  Handels the mouse up event of MapControl
        /// </summary>
        /// <param name="sender">MapControl instance</param>
        /// <param name="e">Mouse event args</param>
        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            // The press that raised the double-click set this flag, so its matching release is
            // swallowed and not reported as a mouse-up.
            if (preventPopup)
            {
                preventPopup = false;
                return;
            }

            // While the timer runs, the press is still undecided. A release within DragThreshold
            // (5 px) on both axes only marks the click, and the tick or the next press decides
            // between click and double-click. A release further away raises nothing.
            if (tempDispatcherTimer.Enabled)
            {
                bool isMinDrag = Math.Abs(e.X - currentMousePoint.X) > DragThreshold || Math.Abs(e.Y - currentMousePoint.Y) > DragThreshold;
                if (!isMinDrag)
                {
                    isClicked = true;
                    return;
                }
            }
            else
            {
                ScreenCoordinateF screenPosition = new ScreenCoordinateF(e.X, e.Y);
                MapMouseEventArgs mapArgs = new MapMouseEventArgs(screenPosition, this.ConvertToWorldCoordinate(screenPosition), e.Button);
                this.OnMapMouseUp(mapArgs);
            }
        }

        /// <summary>
        ///  Handels the mouse move event of MapControl
        /// </summary>
        /// <param name="sender">MapControl instance</param>
        /// <param name="e">Mouse event args</param>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.None)
            {
                Point mousePoint = e.Location;

                ScreenCoordinateF screenPosition = new ScreenCoordinateF(mousePoint.X, mousePoint.Y);
                var geoPoint = this.ConvertToWorldCoordinate(screenPosition);

                bool isMinDrag = Math.Abs(mousePoint.X - currentMousePoint.X) > DragThreshold ||
                    Math.Abs(mousePoint.Y - currentMousePoint.Y) > DragThreshold;

                // After a pending click, moving more than DragThreshold away ends the wait early.
                // The click is raised at once at the press location, not at the present pointer.
                if (isClicked && isMinDrag && tempDispatcherTimer.Enabled)
                {
                    this.tempDispatcherTimer.Stop();
                    ScreenCoordinateF sp = new ScreenCoordinateF(currentMousePoint.X, currentMousePoint.Y);
                    var geoP= this.ConvertToWorldCoordinate(sp);

                    this.OnMapClick(new MapMouseEventArgs(sp, geoP, e.Button));
                }
                else if (!isClicked)
                {
                    this.OnMapMouseMove(new MapMouseEventArgs(screenPosition, geoPoint, e.Button));
                }
            }
            else if (tempDispatcherTimer.Enabled)
            {
                this.tempDispatcherTimer.Stop();
                ScreenCoordinateF screenPosition = new ScreenCoordinateF(currentMousePoint.X, currentMousePoint.Y);
                MapMouseEventArgs mapArgs = new MapMouseEventArgs(screenPosition, this.ConvertToWorldCoordinate(screenPosition), e.Button);
                this.OnMapMouseDown(mapArgs);
            }
            else
            {
                ScreenCoordinateF screenPosition = new ScreenCoordinateF(e.X, e.Y);
                MapMouseEventArgs mapArgs = new MapMouseEventArgs(screenPosition, this.ConvertToWorldCoordinate(screenPosition), e.Button);
                this.OnMapMouseMove(mapArgs);
            }
        }

        /// <summary>
        ///  Handels the mouse down event of MapControl
        /// </summary>
        /// <param name="sender">MapControl instance</param>
        /// <param name="e">Mouse event args</param>
        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            Point location = e.Location;
            // Like the OR test in mouse-up and mouse-move, this counts as a move when either
            // axis shifts by more than DragThreshold. A second press 3 px right and 10 px down
            // does not count as a double-click.
            bool isMinDrag = Math.Abs(location.X - currentMousePoint.X) > DragThreshold || Math.Abs(location.Y - currentMousePoint.Y) > DragThreshold;

            // Only the first press of a sequence records the anchor point and starts the timer. A
            // press while the timer runs never moves the anchor.
            if (!tempDispatcherTimer.Enabled)
            {
                currentMousePoint = location;
                tempDispatcherTimer.Start();
            }
            else if (!isMinDrag && tempDispatcherTimer.Enabled && isClicked)
            {
                preventPopup = true;
                tempDispatcherTimer.Stop();
                ScreenCoordinateF screenPosition = new ScreenCoordinateF(location.X, location.Y);
                MapMouseEventArgs mapArgs = new MapMouseEventArgs(screenPosition, this.ConvertToWorldCoordinate(screenPosition), e.Button);
                this.OnMapDoubleClick(mapArgs);
            }
        }

        /// <summary>
        /// Initialize the timer
        /// </summary>
        private Timer InitializeTimer()
        {
            // Windows Forms timer, so Tick runs on the UI thread between the mouse handlers and
            // never at the same time as them.
            Timer tempDispatcherTimer = new Timer();
            tempDispatcherTimer.Interval = 300;
            // Fires 300 ms after a press that was not cancelled. A completed press/release with no
            // move past the threshold becomes a click, and a press still held becomes a
            // mouse-down. Both report the press location and MouseButtons.None, not the button
            // used.
            tempDispatcherTimer.Tick += (source, e) =>
            {
                // Stopped first so each press sequence resolves only once. Enabled also serves as
                // the flag that a press is undecided.
                tempDispatcherTimer.Stop();
                ScreenCoordinateF screenPosition = new ScreenCoordinateF(currentMousePoint.X, currentMousePoint.Y);
                var geoPoint = this.ConvertToWorldCoordinate(screenPosition);

                if (isClicked)
                {
                    MapMouseEventArgs mapArgs = new MapMouseEventArgs(screenPosition, geoPoint, MouseButtons.None);
                    this.OnMapClick(mapArgs);
                }
                else
                {
                    MapMouseEventArgs mouseArgs = new MapMouseEventArgs(screenPosition, geoPoint, MouseButtons.None);
                    this.OnMapMouseDown(mouseArgs);
                }
            };

            return tempDispatcherTimer;
        }
        
        #region Raise Public Events

        /// <summary>
        /// Raises MapKeyDown event
        /// </summary>
        /// <param name="e">Args of MapKeyDown event</param>
        protected virtual void OnMapKeyDown(MapKeyDownEventArgs e)
        {
            // Every event uses the map control as sender, not this manager, so handlers can cast
            // sender to MapControl.
            this.MapKeyDown?.Invoke(this.mapControl, e);
        }

        /// <summary>
        /// Raises MapMouseDown event
        /// </summary>
        /// <param name="e">Args of MapMouseDown event</param>
        protected virtual void OnMapMouseDown(MapMouseEventArgs e)
        {
            this.MapMouseDown?.Invoke(this.mapControl, e);
        }

        /// <summary>
        /// Raises MapMouseUp event
        /// </summary>
        /// <param name="e">Args of MapMouseUp event</param>
        protected virtual void OnMapMouseUp(MapMouseEventArgs e)
        {
            this.MapMouseUp?.Invoke(this.mapControl, e);
        }

        /// <summary>
        /// Raises MapMouseMove event
        /// </summary>
        /// <param name="e">Args of MapMouseMove event</param>
        protected virtual void OnMapMouseMove(MapMouseEventArgs e)
        {
            this.MapMouseMove?.Invoke(this.mapControl, e);
        }

        /// <summary>
        /// Raises MapClick event
        /// </summary>
        /// <param name="e">Args of MapClick event</param>
        protected virtual void OnMapClick(MapMouseEventArgs e)
        {
            // Listeners run before the flag is reset, so a handler that reads state still sees the
            // click as pending.
            this.MapClick?.Invoke(this.mapControl, e);
            this.isClicked = false;
        }

        /// <summary>
        /// Raises MapDoubleClick event
        /// </summary>
        /// <param name="e">Args of MapDoubleClick event</param>
        protected virtual void OnMapDoubleClick(MapMouseEventArgs e)
        {
            // Clears the pending click so the next press starts a new sequence and not another
            // double-click.
            this.MapDoubleClick?.Invoke(this.mapControl, e);
            this.isClicked = false;
        }

        /// <summary>
        /// Raises MapMouseWheel event
        /// </summary>
        /// <param name="e">Args of MapMouseWheel event</param>
        protected virtual void OnMapMouseWheel(MapMouseEventArgs e)
        {
            this.MapMouseWheel?.Invoke(this.mapControl, e);
        }

        #endregion

        /// <summary>
        /// Converts the screen coordinates to world geo coordinate.
        /// </summary>
        /// <param name="screenPoint">Screen coordinate.</param>
        /// <returns>World <see cref="GeoCoordinate"/></returns>
        private GeoCoordinate ConvertToWorldCoordinate(ScreenCoordinateF screenPoint)
        {
            // Projects the pixel through the visible bound and the control size, then undoes the
            // viewport rotation around the world centre, so the point matches what the user sees
            // on a rotated map.
            GeoCoordinate geoCoordinate = GeoConversion.ConvertToWorldCoordinate(screenPoint, mapControl.CurrentBound, mapControl.Width, mapControl.Height);
            geoCoordinate.Rotate(mapControl.Viewport.Rotation, mapControl.Viewport.WorldCenter.ToCoordinate());
            return geoCoordinate;
        }

        #region IDisposable members

        /// <summary>
        /// Finalizes an instance of the <see cref="EventManager"/> class.
        /// </summary>
        ~EventManager()
        {
            // Called from the finalizer, only managed cleanup is skipped. The timer is left to its
            // own finalization.
            this.Dispose(false);
        }

        /// <summary>
        /// A method to dispose off the used resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A method to dispose off the used resources.
        /// </summary>
        /// <param name="disposing">
        /// true if the dispose is called by the user explicitly, otherwise false.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the timer is released. The handlers added to mapControl stay attached.
                tempDispatcherTimer?.Dispose();
            }
        }

        #endregion
    }
}
