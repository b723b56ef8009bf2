using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace BrareRio.Revit.Dialogs.Tools3D
{
    /// <summary>
    /// Holds a 3D viewport and turns its camera about the origin while the left mouse button drags
    /// over it, as if a ball under the mouse were rolled.
    /// </summary>
    public class TrackballDecorator : Decorator
    {
        private readonly AxisAngleRotation3D m_rotation = new AxisAngleRotation3D();
        private readonly RotateTransform3D m_transform;
        private Point m_previousPosition;

        public TrackballDecorator()
        {
            m_transform = new RotateTransform3D(m_rotation);
        }

        /// <summary>
        /// A transparent background takes the mouse over the whole area, also where the viewport
        /// shows nothing.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
        }

        /// <summary>
        /// A drag starts here; the camera of the viewport held gets the decorator's rotation.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (Child is Viewport3D viewport && viewport.Camera != null)
                viewport.Camera.Transform = m_transform;
            m_previousPosition = e.GetPosition(this);
            CaptureMouse();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            ReleaseMouseCapture();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!IsMouseCaptured)
                return;

            Point position = e.GetPosition(this);
            Vector3D from = projectToBall(m_previousPosition);
            Vector3D to = projectToBall(position);
            m_previousPosition = position;

            Vector3D axis = Vector3D.CrossProduct(from, to);
            if (axis.Length < 1e-9)
                return;
            double angle = Vector3D.AngleBetween(from, to);

            // The camera turns against the drag, so the model seems to follow the mouse.
            Quaternion delta = new Quaternion(axis, -angle);
            Quaternion current = new Quaternion(m_rotation.Axis, m_rotation.Angle) * delta;
            m_rotation.Axis = current.Axis;
            m_rotation.Angle = current.Angle;
        }

        /// <summary>
        /// The point on a unit ball over the decorator's area, seen from the front (z towards the
        /// viewer); points off the ball go to its rim.
        /// </summary>
        private Vector3D projectToBall(Point point)
        {
            double x = point.X / (ActualWidth / 2) - 1;
            double y = 1 - point.Y / (ActualHeight / 2);
            double zz = 1 - x * x - y * y;
            return new Vector3D(x, y, zz > 0 ? Math.Sqrt(zz) : 0);
        }
    }
}
