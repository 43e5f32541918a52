using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace EnvironmentManager.Views;

public static class PathListDragHitTest
{
    /// <summary>
    /// A press on a scroll bar must scroll, not start moving a row.
    /// </summary>
    public static bool CanArmRowDrag(DependencyObject? originalSource, object? rowUnderCursor)
    {
        if (rowUnderCursor is null)
        {
            return false;
        }

        return !IsScrollChrome(originalSource);
    }

    /// <summary>
    /// True when the hit element is a scroll bar, not a row button or the list host.
    /// </summary>
    public static bool IsScrollChrome(DependencyObject? source)
    {
        for (var current = source; current is not null; current = VisualTreeHelper.GetParent(current))
        {
            if (current is ScrollBar)
            {
                return true;
            }

            // Stop at the first row or list, so an outer scroll bar above it never counts.
            if (current is ListViewItem or ListView)
            {
                return false;
            }
        }

        // A null source or a walk to the root counts as not chrome.
        return false;
    }
}
