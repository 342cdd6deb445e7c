// Stand-in for the XAML behaviors library (Microsoft.Xaml.Behaviors.Wpf): the base of a behavior for one type of object.
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

/// <summary>A behavior that can be attached only to a <typeparamref name="T"/>.</summary>
public abstract class Behavior<T> : Behavior where T : DependencyObject
{
    protected Behavior() : base(typeof(T))
    {
    }

#nullable disable annotations
    /// <summary>
    /// The object this behavior is attached to; null while it is not attached. Left without a nullable
    /// annotation, like the library it stands in for, so callers check for null where they need to.
    /// </summary>
    protected new T AssociatedObject => (T)base.AssociatedObject;
#nullable restore annotations
}
