using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace NorvoTix.MapKit.Wpf
{
    /// <summary>
    /// Feeds the mouse into WPF as a touch device, so mouse drags raise the same manipulation
    /// events (pan, pinch zoom and rotation, inertia) as touch. Position is relative to the root
    /// of the active source.
    /// </summary>
    internal class MouseTouchDevice : TouchDevice
    {
        public MouseTouchDevice(int deviceId)
            : base(deviceId)
        {
        }

        public Point Position { get; set; }

        public new void SetActiveSource(PresentationSource activeSource)
        {
            base.SetActiveSource(activeSource);
        }

        public new void Activate()
        {
            base.Activate();
        }

        public new void Deactivate()
        {
            base.Deactivate();
        }

        public new void ReportDown()
        {
            base.ReportDown();
        }

        public new void ReportMove()
        {
            base.ReportMove();
        }

        public new void ReportUp()
        {
            base.ReportUp();
        }

        public override TouchPoint GetTouchPoint(IInputElement relativeTo)
        {
            Point point = Position;
            if (relativeTo != null)
            {
                point = ActiveSource.RootVisual.TransformToDescendant((Visual)relativeTo).Transform(Position);
            }
            return new TouchPoint(this, point, new Rect(point, new Size(1, 1)), TouchAction.Move);
        }

        public override TouchPointCollection GetIntermediateTouchPoints(IInputElement relativeTo)
        {
            return new TouchPointCollection();
        }
    }
}
