using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EnvironmentManager.Behaviors;

/// <summary>
/// Attached behavior for a three-column Grid where a GridSplitter sits BETWEEN two star
/// columns (a list column and a detail column). Plain WPF splitter drags set pixel widths
/// that override star sizing, so after dragging the adjacent list column can stop flexing.
///
/// The splitter exposes <see cref="RestoreColumnProperty"/> (the star column index to put
/// back to 1* during and after a drag) and <see cref="DetailColumnProperty"/> (the
/// adjacent detail column index). On <see cref="System.Windows.Controls.Primitives.Thumb.DragCompleted"/>
/// the detail column's resulting pixel width is snapshotted and written into the
/// <see cref="CollapsibleDetailPane.SavedDetailWidthProperty"/> / <see cref="CollapsibleDetailPane.DetailWidthProperty"/>
/// shared with CollapsibleDetailPane, so re-opening the pane restores the dragged width
/// instead of snapping back to the default.
/// </summary>
public static class StarColumnSplitter
{
    /// <summary>
    /// This property switches the drag handlers on and off: at the default -1 neither handler is
    /// attached, so DetailColumn is never snapshotted either.
    /// </summary>
    public static readonly DependencyProperty RestoreColumnProperty =
        DependencyProperty.RegisterAttached(
            "RestoreColumn",
            typeof(int),
            typeof(StarColumnSplitter),
            new PropertyMetadata(-1, OnRestoreColumnChanged));

    /// <summary>
    /// The column index adjacent to this splitter whose resulting pixel width should be
    /// snapshotted to <see cref="CollapsibleDetailPane.SavedDetailWidthProperty"/> on
    /// DragCompleted, so re-opening the collapsible detail pane restores the dragged width.
    /// </summary>
    public static readonly DependencyProperty DetailColumnProperty =
        DependencyProperty.RegisterAttached(
            "DetailColumn",
            typeof(int),
            typeof(StarColumnSplitter),
            new PropertyMetadata(-1));

    public static int GetRestoreColumn(DependencyObject obj) =>
        (int)obj.GetValue(RestoreColumnProperty);

    public static void SetRestoreColumn(DependencyObject obj, int value) =>
        obj.SetValue(RestoreColumnProperty, value);

    public static int GetDetailColumn(DependencyObject obj) =>
        (int)obj.GetValue(DetailColumnProperty);

    public static void SetDetailColumn(DependencyObject obj, int value) =>
        obj.SetValue(DetailColumnProperty, value);

    private static void OnRestoreColumnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not GridSplitter splitter)
        {
            return;
        }

        // Removing before adding keeps a changed index from attaching the handlers twice, and
        // setting it back to a negative value detaches them.
        splitter.DragDelta -= OnDragDelta;
        splitter.DragCompleted -= OnDragCompleted;

        if ((int)e.NewValue >= 0)
        {
            splitter.DragDelta += OnDragDelta;
            splitter.DragCompleted += OnDragCompleted;
        }
    }

    private static void OnDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
    {
        // Keep the restore column flexing while dragging so the adjacent list column stops
        // fighting the pixel width set by this drag.
        RestoreListStar(sender);
    }

    private static void OnDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
    {
        // The restore column goes back to star first, so the layout pass in SnapshotDetailPixels
        // measures the detail column with the list already flexing.
        RestoreListStar(sender);
        SnapshotDetailPixels(sender);
    }

    /// <summary>
    /// Re-applies the 1* width to this splitter's configured <see cref="RestoreColumnProperty"/>
    /// column, if set. Called on DragDelta (live follow) and DragCompleted (final snap).
    /// </summary>
    private static void RestoreListStar(object sender)
    {
        if (sender is not GridSplitter splitter)
        {
            return;
        }

        var grid = FindAncestorGrid(splitter);
        if (grid == null)
        {
            return;
        }

        var restoreIndex = GetRestoreColumn(splitter);
        if (restoreIndex < 0 || restoreIndex >= grid.ColumnDefinitions.Count)
        {
            return;
        }

        // Overwrites whatever width the column had, including a pixel width left by the drag.
        grid.ColumnDefinitions[restoreIndex].Width = new GridLength(1, GridUnitType.Star);
    }

    /// <summary>
    /// On DragCompleted, snapshots the detail column's resulting rendered pixel width, pins the
    /// detail column to it, and writes it into <see cref="CollapsibleDetailPane.SavedDetailWidthProperty"/>
    /// and <see cref="CollapsibleDetailPane.DetailWidthProperty"/> (the same saved-width DPs the open/
    /// close path restores from).
    /// </summary>
    private static void SnapshotDetailPixels(object sender)
    {
        if (sender is not GridSplitter splitter)
        {
            return;
        }

        var grid = FindAncestorGrid(splitter);
        if (grid == null)
        {
            return;
        }

        var detailIndex = GetDetailColumn(splitter);
        if (detailIndex < 0 || detailIndex >= grid.ColumnDefinitions.Count)
        {
            return;
        }

        var detailCol = grid.ColumnDefinitions[detailIndex];
        // Forces a synchronous layout so ActualWidth reflects the drag's final position rather
        // than the previous pass.
        grid.UpdateLayout();

        // A zero width (collapsed or never laid out) leaves the pinned width and saved widths
        // untouched.
        if (detailCol.ActualWidth > 0)
        {
            // Pin the detail column to its resulting pixel width so the drag takes effect
            // immediately, and record it so CollapsibleDetailPane restores the dragged width
            // instead of the default when the pane is reopened.
            detailCol.Width = new GridLength(detailCol.ActualWidth, GridUnitType.Pixel);

            // The width is not clamped here; reopening through CollapsibleDetailPane raises it to
            // DetailMinWidth if needed.
            CollapsibleDetailPane.SetSavedDetailWidth(grid, detailCol.ActualWidth);
            // DetailWidth is updated too, so the dragged width still applies if the saved width is
            // later cleared or set to zero or less.
            CollapsibleDetailPane.SetDetailWidth(grid, detailCol.ActualWidth);
        }
    }

    /// <summary>
    /// Starts at the splitter itself and returns the nearest Grid in the visual tree, or null when
    /// the element is not in a tree.
    /// </summary>
    private static Grid? FindAncestorGrid(DependencyObject start)
    {
        for (DependencyObject? current = start; current != null; current = VisualTreeHelper.GetParent(current))
        {
            if (current is Grid grid)
            {
                return grid;
            }
        }

        return null;
    }
}
