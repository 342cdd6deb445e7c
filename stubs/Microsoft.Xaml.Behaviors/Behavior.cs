// Stand-in for the XAML behaviors library (Microsoft.Xaml.Behaviors.Wpf): the base of every behavior.
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

/// <summary>
/// Adds reusable functionality to one <see cref="DependencyObject"/>, its associated object. It is a
/// <see cref="Freezable"/> so that it can sit in a XAML collection, bind and declare dependency properties.
/// </summary>
public abstract class Behavior : Freezable
{
    private readonly Type _associatedType;
    private DependencyObject? _associatedObject;

    internal Behavior(Type associatedType)
    {
        _associatedType = associatedType;
    }

    /// <summary>The object this behavior is attached to, or null while it is not attached.</summary>
    protected DependencyObject? AssociatedObject
    {
        get
        {
            ReadPreamble();
            return _associatedObject;
        }
    }

    /// <summary>
    /// Attaches this behavior to <paramref name="dependencyObject"/> and then calls <see cref="OnAttached"/>.
    /// Attaching again to the same object does nothing; a behavior attached elsewhere, or an object of a
    /// type the behavior does not accept, throws <see cref="InvalidOperationException"/>.
    /// </summary>
    public void Attach(DependencyObject dependencyObject)
    {
        ArgumentNullException.ThrowIfNull(dependencyObject);

        if (ReferenceEquals(dependencyObject, _associatedObject))
        {
            return;
        }

        if (_associatedObject is not null)
        {
            throw new InvalidOperationException(
                $"{GetType().Name} is already attached to another object; a behavior can be attached to one object only.");
        }

        if (!_associatedType.IsInstanceOfType(dependencyObject))
        {
            throw new InvalidOperationException(
                $"{GetType().Name} can only be attached to a {_associatedType.Name}, not to a {dependencyObject.GetType().Name}.");
        }

        WritePreamble();
        _associatedObject = dependencyObject;
        WritePostscript();

        OnAttached();
    }

    /// <summary>Calls <see cref="OnDetaching"/> and then releases the associated object; does nothing when not attached.</summary>
    public void Detach()
    {
        if (_associatedObject is null)
        {
            return;
        }

        OnDetaching();

        WritePreamble();
        _associatedObject = null;
        WritePostscript();
    }

    /// <summary>Called after the behavior is attached; <see cref="AssociatedObject"/> is set.</summary>
    protected virtual void OnAttached()
    {
    }

    /// <summary>Called when the behavior is being detached; <see cref="AssociatedObject"/> is still set.</summary>
    protected virtual void OnDetaching()
    {
    }

    /// <summary>Makes a fresh, unattached behavior of the same type, as <see cref="Freezable"/> cloning needs.</summary>
    protected override Freezable CreateInstanceCore()
    {
        return (Freezable)Activator.CreateInstance(GetType())!;
    }

    /// <summary>A behavior holds event subscriptions on one object, so it can never be frozen.</summary>
    protected override bool FreezeCore(bool isChecking)
    {
        return false;
    }
}
