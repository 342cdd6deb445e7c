// Stand-in for the XAML behaviors library (Microsoft.Xaml.Behaviors.Wpf): the behaviors attached to one object.
using System.Collections.Specialized;
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

/// <summary>
/// The behaviors of one object (see <see cref="Interaction.GetBehaviors"/>). While the collection is
/// attached, a behavior added to it is attached to the same object and a removed one is detached.
/// </summary>
public sealed class BehaviorCollection : FreezableCollection<Behavior>
{
    private List<Behavior> _attached = new();
    private DependencyObject? _associatedObject;

    internal BehaviorCollection()
    {
        ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
    }

    /// <summary>
    /// Attaches the collection and every behavior in it to <paramref name="dependencyObject"/>. Attaching
    /// again to the same object does nothing; a collection attached elsewhere throws
    /// <see cref="InvalidOperationException"/>.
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
            throw new InvalidOperationException("A behavior collection can be attached to one object only.");
        }

        WritePreamble();
        _associatedObject = dependencyObject;
        WritePostscript();

        SynchronizeAttachedBehaviors();
    }

    /// <summary>Detaches every behavior in the collection and then the collection itself.</summary>
    public void Detach()
    {
        foreach (var behavior in _attached)
        {
            behavior.Detach();
        }

        _attached = new List<Behavior>();

        WritePreamble();
        _associatedObject = null;
        WritePostscript();
    }

    protected override Freezable CreateInstanceCore()
    {
        return new BehaviorCollection();
    }

    /// <summary>The behaviors hold event subscriptions on one object, so the collection can never be frozen.</summary>
    protected override bool FreezeCore(bool isChecking)
    {
        return false;
    }

    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (_associatedObject is not null)
        {
            SynchronizeAttachedBehaviors();
        }
    }

    /// <summary>
    /// Detaches the behaviors no longer in the collection and attaches the new ones. Comparing with the
    /// list of attached behaviors also covers a reset, which does not name the removed items.
    /// </summary>
    private void SynchronizeAttachedBehaviors()
    {
        var current = this.Distinct().ToList();

        foreach (var removed in _attached.Except(current))
        {
            removed.Detach();
        }

        var associatedObject = _associatedObject!;
        foreach (var added in current.Except(_attached))
        {
            added.Attach(associatedObject);
        }

        _attached = current;
    }
}
