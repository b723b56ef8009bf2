using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace BrareRio.Revit.Dialogs
{
    /// <summary>
    /// Behavior which passes the mouse wheel of the attached element on to its parents,
    /// so that a surrounding scroll viewer keeps scrolling
    /// </summary>
    public sealed class BubbleScrollEvent : Behavior<UIElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewMouseWheel += AssociatedObject_PreviewMouseWheel;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewMouseWheel -= AssociatedObject_PreviewMouseWheel;
            base.OnDetaching();
        }

        private void AssociatedObject_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the preview handled keeps nested controls, such as an inner scroll viewer,
            // from consuming the wheel themselves.
            e.Handled = true;

            // raise the wheel event again, this time as bubbling event
            MouseWheelEventArgs bubbledArgs = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            // Without a RoutedEvent, RaiseEvent throws. Raising it on AssociatedObject makes it
            // bubble from here up through the parents.
            bubbledArgs.RoutedEvent = UIElement.MouseWheelEvent;
            AssociatedObject.RaiseEvent(bubbledArgs);
        }
    }
}
