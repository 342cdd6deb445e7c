// Stand-in for the XAML behaviors library (Microsoft.Xaml.Behaviors.Wpf): the attached property that holds an object's behaviors.
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

/// <summary>
/// Holds the behaviors of any <see cref="DependencyObject"/>, so XAML can write
/// <c>&lt;b:Interaction.Behaviors&gt;</c> and add behaviors to it.
/// </summary>
public static class Interaction
{
    /// <summary>
    /// Registered under another name than "Behaviors" so that XAML cannot set a collection of its own:
    /// it reads the collection through <see cref="GetBehaviors"/> and adds its items to it.
    /// </summary>
    private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
        "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction),
        new FrameworkPropertyMetadata(null, OnBehaviorsChanged));

    /// <summary>
    /// The behaviors of <paramref name="obj"/>. The first read creates an empty collection, attached to
    /// <paramref name="obj"/>, so every behavior added to it later is attached at once.
    /// </summary>
    public static BehaviorCollection GetBehaviors(DependencyObject obj)
    {
        ArgumentNullException.ThrowIfNull(obj);

        var behaviors = (BehaviorCollection?)obj.GetValue(BehaviorsProperty);
        if (behaviors is null)
        {
            behaviors = new BehaviorCollection();
            obj.SetValue(BehaviorsProperty, behaviors);
        }

        return behaviors;
    }

    private static void OnBehaviorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var oldBehaviors = (BehaviorCollection?)e.OldValue;
        var newBehaviors = (BehaviorCollection?)e.NewValue;

        if (ReferenceEquals(oldBehaviors, newBehaviors))
        {
            return;
        }

        oldBehaviors?.Detach();
        newBehaviors?.Attach(d);
    }
}
