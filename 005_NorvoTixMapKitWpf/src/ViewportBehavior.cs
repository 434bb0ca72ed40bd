/*
 * Turns pointer and touch input into new map viewports and returns them in a
 * ManipulationBehaviorResult rather than moving the map itself. A drag or pinch converts the
 * manipulation delta from pixels into a new world centre, scale and rotation. A double click zooms
 * in one step, and the wheel zooms in or out one step, through the map's scale list. Two flags
 * switch inertia after release and pinch rotation on or off, and they are saved to and loaded from
 * XML.
 */
using System;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;
using Point = System.Windows.Point;

namespace NorvoTix.MapKit.Wpf
{
    public class ViewportBehavior : ManipulationBehavior
    {

        #region Fields
        /// <summary>
        /// When set, a release hands the gesture to WPF inertia so panning and pinch zoom keep
        /// gliding.
        /// </summary>
        private bool _isPanningInertiaEnabled;
        /// <summary>
        /// When set, the rotation in a pinch gesture also turns the map.
        /// </summary>
        private bool _isPinchRotationEnabled;
        #endregion

        #region Ctor
        public ViewportBehavior()
        {
            _isPanningInertiaEnabled = true;
            _isPinchRotationEnabled = true;
        }
        #endregion

        #region Public Properties
        public bool IsPanningInertiaEnabled
        {
            get { return _isPanningInertiaEnabled; }
            set { _isPanningInertiaEnabled = value; }
        }

        public bool IsPinchRotationEnabled
        {
            get { return _isPinchRotationEnabled; }
            set { _isPinchRotationEnabled = value; }
        }
        #endregion

        #region Public Method
        public override FrameworkElement Container
        {
            get
            {
                return null;
            }
        }

        public override void Refresh(RefreshType refreshType)
        {

        }

        public override ManipulationBehaviorResult OnMapMouseUp(MapMouseUpEventArgs e)
        {
            // Inertia is configured on the original manipulation arguments before the base class
            // handles the release.
            if (_isPanningInertiaEnabled)
            {
                e.OriginalEventArgs.TranslationBehavior = new InertiaTranslationBehavior
                {
                    DesiredDeceleration = 0.0096
                };

                e.OriginalEventArgs.ExpansionBehavior = new InertiaExpansionBehavior
                {
                    DesiredDeceleration = 0.96
                };
            }
            return base.OnMapMouseUp(e);
        }

        public override ManipulationBehaviorResult OnMapMouseMove(MapMouseMoveEventArgs e)
        {
            ManipulationBehaviorResult result = base.OnMapMouseMove(e);
            // Without manipulation data, the base result is returned as it is and no new viewport
            // is proposed.
            if (e.OriginalManipulationEventArgs != null)
            {
                double resolution = GeoConversion.ConvertToResolution(MapInfo.CurrentScale, MapInfo.MapUnit);
                // X is negated because dragging right moves the centre left. Y keeps its sign
                // because screen Y points down while world Y points up.
                double dx = resolution * (-e.OriginalManipulationEventArgs.DeltaManipulation.Translation.X);
                double dy = resolution * (e.OriginalManipulationEventArgs.DeltaManipulation.Translation.Y);
                GeoCoordinate d = new GeoCoordinate(MapInfo.CurrentCenter.X, MapInfo.CurrentCenter.Y);
                d.X += dx;
                d.Y += dy;
                // Turns the world offset by the map rotation so that a drag follows the rotated
                // screen.
                d.Rotate(MapInfo.Rotation, MapInfo.CurrentCenter.ToCoordinate());

                //Translate
                Point tp = new Point(d.X, d.Y);

                //Scale and  rotation
                Matrix mat = Matrix.Identity;

                double mapScale = MapInfo.CurrentScale;
                // A pinch scale above 1 zooms in: a current scale of 1000 with a delta of 2 gives
                // a worldScale of 500.
                double worldScale = mapScale / e.OriginalManipulationEventArgs.DeltaManipulation.Scale.X;
                // This is the factor applied to the centre, 0.5 in that example, which pulls the
                // centre halfway towards the touched point.
                double scale = worldScale / MapInfo.CurrentScale;

                mat.ScaleAt(scale, scale, e.WorldCoordinate.X, e.WorldCoordinate.Y);

                if (_isPinchRotationEnabled)
                {
                    // Rotate
                    mat.RotateAt(e.OriginalManipulationEventArgs.DeltaManipulation.Rotation, e.WorldCoordinate.X, e.WorldCoordinate.Y);
                }
                tp = mat.Transform(tp);
                GeoPoint center = new GeoPoint(tp.X, tp.Y);
                // Adds the pinch rotation only when rotation is enabled, then normalises the angle
                // through GetAngleInRange.
                double rotation = _isPinchRotationEnabled ? MapInfo.Rotation + e.OriginalManipulationEventArgs.DeltaManipulation.Rotation : MapInfo.Rotation;
                rotation = NorvoTix.MapKit.Utilities.GeoCommonHelper.GetAngleInRange(rotation);
                result.Viewport = new MapViewport(center, worldScale, rotation);
            }

            return result;
        }

        public override ManipulationBehaviorResult OnMapDoubleClick(MapDoubleClickEventArgs e)
        {
            ManipulationBehaviorResult result = base.OnMapDoubleClick(e);

            // The target is the next scale in from the current one in the map's scale list.
            double zoomInScale = ZoomScaleIn(MapInfo);

            //World Center
            GeoPoint wc = GeoCommonHelper.GetWorldCenterAfterZooming(MapInfo.CurrentCenter, zoomInScale / MapInfo.CurrentScale, new GeoPoint(e.WorldCoordinate));
            // A duration of one millisecond makes the double-click zoom effectively instant.
            result.ViewportAnimationDuration = TimeSpan.FromMilliseconds(1);
            result.Viewport = new MapViewport(wc, zoomInScale, MapInfo.Rotation);
            return result;
        }

        public override ManipulationBehaviorResult OnMapMouseWheel(MapMouseWheelEventArgs e)
        {
            ManipulationBehaviorResult result = base.OnMapMouseWheel(e);

            MapInfo mapInfo = MapInfo;
            double scale = e.PreviousViewport.WorldScale;
            GeoCommonHelper.GetSnappedScaleIndex(scale, mapInfo.Scales);

            // A positive delta zooms in, while a zero or negative delta zooms out.
            if (e.OriginalEventArgs.Delta > 0)
            {
                scale = ZoomScaleIn(mapInfo);
            }
            else
            {
                scale = ZoomScaleOut(mapInfo);
            }

            //World Center
            GeoPoint wc = GeoCommonHelper.GetWorldCenterAfterZooming(MapInfo.CurrentCenter, scale / MapInfo.CurrentScale, new GeoPoint(e.WorldCoordinate));
            // Unlike the double click, a wheel step animates over one second.
            result.ViewportAnimationDuration = TimeSpan.FromMilliseconds(1000);
            result.Viewport = new MapViewport(wc, scale, MapInfo.Rotation);
            return result;
        }

        public override void LoadFromXml(XElement state)
        {
            // The base state loads first, then the two flags. The element names must match those
            // written by SaveAsXml.
            base.LoadFromXml(state);
            IsPanningInertiaEnabled = state.ReadBoolean("IsPanningInertiaEnabled");
            IsPinchRotationEnabled = state.ReadBoolean("IsPinchRotationEnabled");
        }

        public override XElement SaveAsXml()
        {
            XElement result = base.SaveAsXml();
            result.AppendBoolean("IsPanningInertiaEnabled", IsPanningInertiaEnabled);
            result.AppendBoolean("IsPinchRotationEnabled", IsPinchRotationEnabled);
            return result;
        }
        #endregion

        #region Private Method

        private static double ZoomScaleIn(MapInfo mapInfo)
        {
            // Both helpers step from the current scale through mapInfo.Scales, so the zoom lands
            // on a listed scale.
            return GeoCommonHelper.ZoomScaleIn(mapInfo.CurrentScale, mapInfo.Scales);
        }

        private static double ZoomScaleOut(MapInfo mapInfo)
        {
            return GeoCommonHelper.ZoomScaleOut(mapInfo.CurrentScale, mapInfo.Scales);
        }
        #endregion


    }
}
