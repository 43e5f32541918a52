using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace EnvironmentManager.Views;

/// <summary>Base of the section views: the visual-tree searches their code-behind uses.</summary>
public class ViewBase : UserControl
{
    /// <summary>The nearest <typeparamref name="T"/> at or above <paramref name="start"/>.</summary>
    protected static T? FindAncestor<T>(DependencyObject start)
        where T : DependencyObject
    {
        // Starts with start itself, so an element that is already a T is returned.
        for (var current = start; current is not null; current = ParentOf(current))
        {
            if (current is T match)
            {
                return match;
            }
        }

        return null;
    }

    /// <summary>The first <typeparamref name="T"/> below <paramref name="root"/>.</summary>
    protected static T? FindDescendant<T>(DependencyObject root)
        where T : DependencyObject =>
        Descendants(root).OfType<T>().FirstOrDefault();

    /// <summary>The first <typeparamref name="T"/> below <paramref name="root"/> whose automation name is <paramref name="name"/>.</summary>
    protected static T? FindDescendantByAutomationName<T>(DependencyObject root, string name)
        where T : DependencyObject =>
        Descendants(root).OfType<T>().FirstOrDefault(element => AutomationProperties.GetName(element) == name);

    /// <summary>
    /// Depth first, parent before children, so "first" means first in tree order, not shallowest.
    /// </summary>
    private static IEnumerable<DependencyObject> Descendants(DependencyObject root)
    {
        // The child count is read again on every pass, and the walk is lazy, so a search stops at
        // its first match.
        for (var index = 0; index < VisualTreeHelper.GetChildrenCount(root); index++)
        {
            var child = VisualTreeHelper.GetChild(root, index);
            yield return child;
            foreach (var descendant in Descendants(child))
            {
                yield return descendant;
            }
        }
    }

    // Text elements such as a Run are not in the visual tree; their logical parent leads back to it.
    private static DependencyObject? ParentOf(DependencyObject element) =>
        element is Visual or Visual3D ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
}
