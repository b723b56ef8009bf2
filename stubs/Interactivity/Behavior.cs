// Replacement for System.Windows.Interactivity's Behavior<T>: a behavior attached to one WPF object.
namespace System.Windows.Interactivity
{
    /// <summary>
    /// Adds behavior to the object it is attached to: OnAttached runs once the object is set,
    /// OnDetaching before it is let go.
    /// </summary>
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        /// <summary>
        /// The object the behavior is attached to, or null.
        /// </summary>
        protected T AssociatedObject { get; private set; }

        /// <summary>
        /// Attaches the behavior to the object, which must be a T.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = (T)dependencyObject;
            OnAttached();
        }

        /// <summary>
        /// Detaches the behavior from its object.
        /// </summary>
        public void Detach()
        {
            if (AssociatedObject == null)
                return;
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
