/*
 * Turns WPF mouse, touch-manipulation, wheel and key input on a MapControl's EventContainer into
 * map events that carry both the screen position and the matching world coordinate. Mouse presses,
 * moves and releases are fed to a MouseTouchDevice. The manipulation handlers, together with a 300
 * ms DispatcherTimer, sort each press into a click, a double click, a press-and-drag or a release.
 * The timer, the press point and the isDoubleClick flag are state shared by those handlers.
 * ManipulationStarting must run before the delta, inertia and completed handlers, because it
 * creates the timer they read. Key presses reach every initialized instance that is still alive
 * through one static class handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;
using System.Windows.Threading;
using Point = System.Windows.Point;

namespace NorvoTix.MapKit.Wpf
{
    /// <summary>
    /// Initialize must be called before any input arrives: every handler reads map, and
    /// GetWorldCoordinate needs its size, bound and viewport.
    /// </summary>
    internal class EventManager
    {
        public event EventHandler<MapMouseWheelEventArgs> MapMouseWheel;
        public event EventHandler<MapClickEventArgs> MapClick;
        public event EventHandler<MapDoubleClickEventArgs> MapDoubleClick;
        public event EventHandler<MapMouseMoveEventArgs> MapMouseMove;
        public event EventHandler<MapMouseDownEventArgs> MapMouseDown;
        public event EventHandler<MapMouseUpEventArgs> MapMouseUp;
        public event EventHandler<MapDeltaCompletedEventArgs> MapDeltaCompleted;
        public event EventHandler<MapKeyDownEventArgs> MapKeyDown;

        /// <summary>
        /// Read once from SystemParameters.MinimumHorizontalDragDistance in the static constructor
        /// and applied to both axes, so vertical movement is judged by the horizontal threshold
        /// too.
        /// </summary>
        private static readonly double MIN_DRAY_DISTANCE;

        /// <summary>
        /// Weak references let a manager and its map be collected while the static Window handler
        /// stays registered. Dead entries are pruned on each key press. Locking this list also
        /// guards keyDownRegistered.
        /// </summary>
        private static readonly List<WeakReference<EventManager>> keyDownTargets = new List<WeakReference<EventManager>>();
        private static bool keyDownRegistered;

        /// <summary>
        /// True from a quick in-place release until the next MapClick or MapDoubleClick clears it.
        /// It marks a tap that is waiting to see whether a second one follows, not a finished
        /// double click.
        /// </summary>
        private bool isDoubleClick;

        private MapControl map;
        /// <summary>
        /// Emulated device for the current mouse press, or null. At most one is active, and it is
        /// reported up and dropped on release, leave, capture loss or the next press.
        /// </summary>
        private MouseTouchDevice mouseTouchDevice;

		/// <summary>
		/// Position of the first contact of the current press, in EventContainer coordinates; later
		/// clicks, downs and movement checks measure from it.
		/// </summary>
		private Point _startPoint;
        /// <summary>
        /// Created on the first ManipulationStarting. While it runs, the press is still undecided,
        /// and its Tick, a delta, a hover move or a second tap each end that state.
        /// </summary>
        private DispatcherTimer _eventTimer;

        /// <summary>
        /// Latest raw PreviewMouseMove args, handed to the next manipulation delta's MapMouseMove
        /// and then cleared, so each is passed on at most once.
        /// </summary>
        private MouseEventArgs lastmousemoveevent;

        public EventManager() { }

        public void Initialize(MapControl map)
        {
            this.map = map;
            // Registered on the Window class, so key presses in any window raise MapKeyDown, not
            // only those aimed at the map. The class handler is registered once and managers are held weakly.
            lock (keyDownTargets)
            {
                if (!keyDownRegistered)
                {
                    System.Windows.EventManager.RegisterClassHandler(typeof(Window), Keyboard.KeyDownEvent, new KeyEventHandler(OnWindowKeyDown));
                    keyDownRegistered = true;
                }
                keyDownTargets.Add(new WeakReference<EventManager>(this));
            }
            // Wheel input needs no press logic and is passed straight through, with the cursor
            // position taken relative to EventContainer.
            this.map.EventContainer.MouseWheel += (s, e) =>
                {
                    Point point = e.GetPosition(this.map.EventContainer);
                    ScreenCoordinateF position = new ScreenCoordinateF((float)point.X, (float)point.Y);
                    MapMouseWheelEventArgs args = new MapMouseWheelEventArgs(position, GetWorldCoordinate(position), e);
                    OnMapMouseWheel(args);
                };
            // Preview handlers see the mouse before child elements inside EventContainer can mark
            // it handled.
            this.map.EventContainer.PreviewMouseDown += OnMouseDown;
            this.map.EventContainer.PreviewMouseMove += OnMouseMove;
            this.map.EventContainer.PreviewMouseUp += OnMouseUp;
            this.map.EventContainer.LostMouseCapture += OnMouseLost;
            this.map.EventContainer.MouseLeave += OnMouseLeave;

            // Manipulation events carry the press, drag and tap logic.
            this.map.EventContainer.ManipulationStarting += OnMouseManipulationStarting;
            this.map.EventContainer.ManipulationDelta += OnMouseManipulationDelta;
            this.map.EventContainer.ManipulationInertiaStarting += OnManipulationInertiaStarting;
            this.map.EventContainer.ManipulationCompleted += OnMouseManipulationCompleted;
        }

        private static void OnWindowKeyDown(object sender, KeyEventArgs e)
        {
            // Live targets are copied out under the lock and raised after it is released. A
            // handler that adds a manager therefore cannot change the list while it is being
            // walked, and no handler runs while holding the lock.
            List<EventManager> targets = new List<EventManager>();
            lock (keyDownTargets)
            {
                keyDownTargets.RemoveAll(r => { EventManager m; return !r.TryGetTarget(out m); });
                foreach (WeakReference<EventManager> r in keyDownTargets)
                {
                    EventManager m;
                    if (r.TryGetTarget(out m))
                    {
                        targets.Add(m);
                    }
                }
            }
            foreach (EventManager m in targets)
            {
                m.OnMapKeyDown(new MapKeyDownEventArgs(e.Key));
            }
        }

        private void OnMouseManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            e.Handled = true;
            // A pending tap is left to the timer or to a second tap, so no MapDeltaCompleted
            // follows a plain click.
            if (isDoubleClick)
            {
                return;
            }
            ScreenCoordinateF position = new ScreenCoordinateF((float)e.ManipulationOrigin.X, (float)e.ManipulationOrigin.Y);
            MapDeltaCompletedEventArgs args = new MapDeltaCompletedEventArgs(position, GetWorldCoordinate(position), e);
            OnMapDeltaCompleted(args);
        }

        private void OnManipulationInertiaStarting(object sender, ManipulationInertiaStartingEventArgs e)
        {
            // A running timer means the contact was lifted within 300 ms of the press and no delta
            // stopped the timer. A lift inside the drag distance marks a pending tap; for example,
            // 2 px across and 3 px down with a 4 px threshold.
            if (_eventTimer.IsEnabled)
            {
                double deltaX = Math.Abs(e.ManipulationOrigin.X - _startPoint.X);
                double deltaY = Math.Abs(e.ManipulationOrigin.Y - _startPoint.Y);
                if (!(deltaX > MIN_DRAY_DISTANCE || deltaY > MIN_DRAY_DISTANCE))
                {
                    isDoubleClick = true;
                }
            }
            else
            {
                // A stopped timer means the Tick or a delta already turned the press into
                // MapMouseDown, so the lift ends it with MapMouseUp at the manipulation origin.
                ScreenCoordinateF position = new ScreenCoordinateF((float)e.ManipulationOrigin.X, (float)e.ManipulationOrigin.Y);
                MapMouseUpEventArgs args = new MapMouseUpEventArgs(position, GetWorldCoordinate(position), e);
                OnMapMouseUp(args);
            }
            e.Handled = true;
        }

        private void OnMouseManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // The first delta inside the 300 ms window turns the press into a drag at once.
            // MapMouseDown is raised at the press point rather than the current one, so it pairs
            // with the later MapMouseUp.
            if (_eventTimer.IsEnabled)
            {
                _eventTimer.Stop();
                ScreenCoordinateF position = new ScreenCoordinateF((float)_startPoint.X, (float)_startPoint.Y);
                MapMouseDownEventArgs args = new MapMouseDownEventArgs(position, GetWorldCoordinate(position));
                OnMapMouseDown(args);
            }
            else
            {
                // Later deltas report the manipulation origin as a move, along with the latest raw
                // mouse args if one arrived since the last delta.
                ScreenCoordinateF position = new ScreenCoordinateF((float)e.ManipulationOrigin.X, (float)e.ManipulationOrigin.Y);
                MapMouseMoveEventArgs args = new MapMouseMoveEventArgs(position, GetWorldCoordinate(position), lastmousemoveevent, e);
                OnMapMouseMove(args);
                lastmousemoveevent = null;
            }
        }

        private void OnMouseManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            e.ManipulationContainer = map.EventContainer;
            // Mode All lets the manipulation carry translation, scale and rotation, measured
            // within EventContainer.
            e.Mode = ManipulationModes.All;

            // Built once and reused. Its Tick decides an undecided press 300 ms after the press,
            // not after the release: a pending tap becomes MapClick, and a held press becomes
            // MapMouseDown. For example, a press at 0 ms released in place at 120 ms yields
            // MapClick at 300 ms unless a second tap comes first.
            if (_eventTimer == null)
            {
				_eventTimer = new DispatcherTimer
				{
					Interval = TimeSpan.FromMilliseconds(300)
				};
                _eventTimer.Tick += (se, ev) =>
                    {
                        _eventTimer.Stop();
                        ScreenCoordinateF position = new ScreenCoordinateF((float)_startPoint.X, (float)_startPoint.Y);
                        GeoCoordinate coordinate = GetWorldCoordinate(position);
                        if (isDoubleClick)
                        {
                            MapClickEventArgs args = new MapClickEventArgs(position, coordinate);
                            OnMapClick(args);
                        }
                        else
                        {
                            MapMouseDownEventArgs args = new MapMouseDownEventArgs(position, coordinate);
                            OnMapMouseDown(args);
                        }
                    };
            }
            Point currentPoint = e.Manipulators.First().GetPosition(map.EventContainer);
            // Either axis passing the drag distance counts as moved, as in the release and move
            // checks. A second tap offset along only one axis is not in place.
            bool moved = Math.Abs(currentPoint.X - _startPoint.X) > MIN_DRAY_DISTANCE || Math.Abs(currentPoint.Y - _startPoint.Y) > MIN_DRAY_DISTANCE;
            // A single contact with no press pending opens a new 300 ms window at this point.
            // Contacts with more than one manipulator take neither branch.
            if (e.Manipulators.Count() == 1 && !_eventTimer.IsEnabled)
            {
                _startPoint = currentPoint;
                _eventTimer.Start();
            }
            else if (e.Manipulators.Count() == 1 && !moved && _eventTimer.IsEnabled && isDoubleClick)
            {
                // This is a second in-place tap while a tap is pending. Stopping the timer
                // prevents a MapClick, and cancelling keeps this tap from raising delta, inertia
                // or completion events.
                _eventTimer.Stop();
                e.Cancel();
                ScreenCoordinateF position = new ScreenCoordinateF((float)currentPoint.X, (float)currentPoint.Y);
                MapDoubleClickEventArgs args = new MapDoubleClickEventArgs(position, GetWorldCoordinate(position));
                OnMapDoubleClick(args);
            }
        }

        static EventManager()
        {
            MIN_DRAY_DISTANCE = SystemParameters.MinimumHorizontalDragDistance;
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any device still active from an earlier press is reported up first, so only one
            // emulated contact exists at a time.
            if (mouseTouchDevice != null && mouseTouchDevice.IsActive)
            {
                mouseTouchDevice.ReportUp();
                mouseTouchDevice.Deactivate();
                mouseTouchDevice = null;
            }

            // The device position is relative to the root (GetPosition(null)), unlike the
            // EventContainer positions used for map events.
            mouseTouchDevice = new MouseTouchDevice(e.MouseDevice.GetHashCode());
            mouseTouchDevice.SetActiveSource(e.MouseDevice.ActiveSource);
            mouseTouchDevice.Position = e.GetPosition(null);
            mouseTouchDevice.Activate();
            mouseTouchDevice.ReportDown();
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the container ends the emulated press the same way a release does.
            this.OnMouseLost(sender, e);
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.OnMouseLost(sender, e);
            // Releases the capture that OnMapMouseDown takes.
            map.EventContainer.ReleaseMouseCapture();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            lastmousemoveevent = e;
            // With no button held this is a hover, since no press is being tracked.
            if (e.LeftButton == MouseButtonState.Released && e.RightButton == MouseButtonState.Released && e.MiddleButton == MouseButtonState.Released && e.XButton1 == MouseButtonState.Released && e.XButton2 == MouseButtonState.Released)
            {
                var move = e.GetPosition(map.EventContainer);
                ScreenCoordinateF position = new ScreenCoordinateF((float)move.X, (float)move.Y);
                GeoCoordinate coordinate = GetWorldCoordinate(position);

                // As in OnMouseManipulationStarting, movement on either axis counts here.
                bool moved = Math.Abs(move.X - _startPoint.X) > MIN_DRAY_DISTANCE || Math.Abs(move.Y - _startPoint.Y) > MIN_DRAY_DISTANCE;
                // Moving beyond the drag distance while a tap is pending settles it as a single
                // click at once, before the timer ends, placed at the press point.
                if (isDoubleClick && moved && _eventTimer.IsEnabled)
                {
                    _eventTimer.Stop();
                    ScreenCoordinateF position1 = new ScreenCoordinateF((float)_startPoint.X, (float)_startPoint.Y);
                    GeoCoordinate coordinate1 = GetWorldCoordinate(position1);
                    MapClickEventArgs args1 = new MapClickEventArgs(position1, coordinate1);
                    OnMapClick(args1);
                }
                else if (!isDoubleClick)
                {
                    // Hover moves are reported only when no tap is pending; a pending tap with no
                    // real movement raises nothing.
                    MapMouseMoveEventArgs args = new MapMouseMoveEventArgs(position, coordinate, e, null);
                    OnMapMouseMove(args);
                }
            }
            else if (mouseTouchDevice != null && mouseTouchDevice.IsActive)
            {
                // A held button sends the position to the active emulated device instead of
                // raising a map event.
                mouseTouchDevice.Position = e.GetPosition(null);
                mouseTouchDevice.ReportMove();
            }
        }

        private GeoCoordinate GetWorldCoordinate(ScreenCoordinateF coordinate)
        {
            // The screen point is mapped through the current bound and the map's actual size, then
            // rotated by the viewport rotation about its world center, so results follow a rotated
            // map.
            GeoCoordinate newCoordinate = GeoConversion.ConvertToWorldCoordinate(coordinate, map.CurrentBound, map.ActualWidth, map.ActualHeight);
            newCoordinate.Rotate(map.Viewport.Rotation, map.Viewport.WorldCenter.ToCoordinate());
            return newCoordinate;
        }

        private void OnMouseLost(object sender, MouseEventArgs e)
        {
            // Does nothing without an active device, so a leave followed by an up or a capture
            // loss reports the lift only once.
            if (mouseTouchDevice != null && mouseTouchDevice.IsActive)
            {
                mouseTouchDevice.Position = e.GetPosition(null);
                mouseTouchDevice.ReportUp();
                mouseTouchDevice.Deactivate();
                mouseTouchDevice = null;
            }
        }

        protected virtual void OnMapDoubleClick(MapDoubleClickEventArgs args)
        {
            if (MapDoubleClick != null)
            {
                MapDoubleClick(map, args);
            }
            // Clearing the flag after raising ends the pending tap, so the next press starts
            // fresh.
            isDoubleClick = false;
        }

        protected virtual void OnMapClick(MapClickEventArgs args)
        {
            if (MapClick != null)
            {
                MapClick(map, args);
            }
            isDoubleClick = false;
        }

        protected virtual void OnMapMouseMove(MapMouseMoveEventArgs args)
        {
            if (MapMouseMove != null)
            {
                MapMouseMove(map, args);
            }
        }

        protected virtual void OnMapMouseDown(MapMouseDownEventArgs args)
        {
            // Capture keeps moves and the release going to EventContainer while the pointer is
            // outside it.
            if (!map.EventContainer.IsMouseCaptured)
            {
                map.EventContainer.CaptureMouse();
            }
            if (MapMouseDown != null)
            {
                MapMouseDown(map, args);
            }
        }

        protected virtual void OnMapMouseUp(MapMouseUpEventArgs args)
        {
            if (MapMouseUp != null)
            {
                MapMouseUp(map, args);
            }
        }
        
        protected virtual void OnMapMouseWheel(MapMouseWheelEventArgs args)
        {
            if (MapMouseWheel != null)
            {
                MapMouseWheel(map, args);
            }
        }

        protected virtual void OnMapDeltaCompleted(MapDeltaCompletedEventArgs args)
        {
            if (MapDeltaCompleted != null)
            {
                MapDeltaCompleted(map, args);
            }
        }

        protected virtual void OnMapKeyDown(MapKeyDownEventArgs args)
        {
            if (MapKeyDown != null)
            {
                // Unlike the other events, the sender here is this manager, not the map.
                MapKeyDown(this, args);
            }
        }

    }
}
