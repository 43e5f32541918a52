using System.Windows;
using System.Windows.Controls;

namespace EnvironmentManager.Behaviors;

/// <summary>
/// Attached property for collapsing/expanding a detail pane column in a Grid.
/// When IsOpen is false, the detail column is collapsed to zero width.
/// When IsOpen is true, the detail column expands to its remembered width.
/// </summary>
public static class CollapsibleDetailPane
{
    /// <summary>
    /// Default false means collapsed. WPF only raises the callback when the value changes, so a
    /// grid that starts with IsOpen false is never collapsed by this property alone; call Refresh
    /// for that.
    /// </summary>
    public static readonly DependencyProperty IsOpenProperty =
        DependencyProperty.RegisterAttached(
            "IsOpen",
            typeof(bool),
            typeof(CollapsibleDetailPane),
            new PropertyMetadata(false, OnIsOpenChanged));

    /// <summary>
    /// The splitter column index (default 1)
    /// </summary>
    public static readonly DependencyProperty SplitterColumnProperty =
        DependencyProperty.RegisterAttached(
            "SplitterColumn",
            typeof(int),
            typeof(CollapsibleDetailPane),
            new PropertyMetadata(1));

    /// <summary>
    /// The detail column index (default 2)
    /// </summary>
    public static readonly DependencyProperty DetailColumnProperty =
        DependencyProperty.RegisterAttached(
            "DetailColumn",
            typeof(int),
            typeof(CollapsibleDetailPane),
            new PropertyMetadata(2));

    /// <summary>
    /// The list column index that flexes to consume remaining width (default 0)
    /// </summary>
    public static readonly DependencyProperty ListColumnProperty =
        DependencyProperty.RegisterAttached(
            "ListColumn",
            typeof(int),
            typeof(CollapsibleDetailPane),
            new PropertyMetadata(0));

    /// <summary>
    /// Preferred detail width when open (default 320)
    /// </summary>
    public static readonly DependencyProperty DetailWidthProperty =
        DependencyProperty.RegisterAttached(
            "DetailWidth",
            typeof(double),
            typeof(CollapsibleDetailPane),
            new PropertyMetadata(320.0));

    /// <summary>
    /// Minimum detail width when open (default 260). Never applied while collapsed (IsOpen == false).
    /// </summary>
    public static readonly DependencyProperty DetailMinWidthProperty =
        DependencyProperty.RegisterAttached(
            "DetailMinWidth",
            typeof(double),
            typeof(CollapsibleDetailPane),
            new PropertyMetadata(260.0));

    /// <summary>
    /// The last known good detail width (for restoration when reopening)
    /// </summary>
    public static readonly DependencyProperty SavedDetailWidthProperty =
        DependencyProperty.RegisterAttached(
            "SavedDetailWidth",
            typeof(double),
            typeof(CollapsibleDetailPane),
            new PropertyMetadata(double.NaN));

    public static bool GetIsOpen(DependencyObject obj) =>
        (bool)obj.GetValue(IsOpenProperty);

    public static void SetIsOpen(DependencyObject obj, bool value) =>
        obj.SetValue(IsOpenProperty, value);

    public static int GetSplitterColumn(DependencyObject obj) =>
        (int)obj.GetValue(SplitterColumnProperty);

    public static void SetSplitterColumn(DependencyObject obj, int value) =>
        obj.SetValue(SplitterColumnProperty, value);

    public static int GetDetailColumn(DependencyObject obj) =>
        (int)obj.GetValue(DetailColumnProperty);

    public static void SetDetailColumn(DependencyObject obj, int value) =>
        obj.SetValue(DetailColumnProperty, value);

    public static int GetListColumn(DependencyObject obj) =>
        (int)obj.GetValue(ListColumnProperty);

    public static void SetListColumn(DependencyObject obj, int value) =>
        obj.SetValue(ListColumnProperty, value);

    public static double GetDetailWidth(DependencyObject obj) =>
        (double)obj.GetValue(DetailWidthProperty);

    public static void SetDetailWidth(DependencyObject obj, double value) =>
        obj.SetValue(DetailWidthProperty, value);

    public static double GetDetailMinWidth(DependencyObject obj) =>
        (double)obj.GetValue(DetailMinWidthProperty);

    public static void SetDetailMinWidth(DependencyObject obj, double value) =>
        obj.SetValue(DetailMinWidthProperty, value);

    public static double GetSavedDetailWidth(DependencyObject obj) =>
        (double)obj.GetValue(SavedDetailWidthProperty);

    public static void SetSavedDetailWidth(DependencyObject obj, double value) =>
        obj.SetValue(SavedDetailWidthProperty, value);

    /// <summary>
    /// Re-applies collapse/expand column sizing for <paramref name="grid"/> based on its
    /// current <see cref="IsOpenProperty"/> value.
    /// </summary>
    public static void Refresh(Grid grid)
    {
        ArgumentNullException.ThrowIfNull(grid);
        // Re-applies from the current value even when it has not changed, which the change
        // callback never does.
        Apply(grid, GetIsOpen(grid));
    }

    private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only a Grid host is sized; on any other element the property is silently ignored.
        if (d is not Grid grid)
        {
            return;
        }

        // Before the grid is loaded, apply again once it loads. Unsubscribe-then-subscribe
        // avoids duplicate Loaded handlers if the value changes twice before first load.
        if (!grid.IsLoaded)
        {
            grid.Loaded -= OnGridLoaded;
            grid.Loaded += OnGridLoaded;
        }

        // Applies at once even before load. Before layout, ActualWidth is still 0, so closing
        // saves the declared pixel width instead.
        Apply(grid, (bool)e.NewValue);
    }

    private static void OnGridLoaded(object sender, RoutedEventArgs _)
    {
        var grid = (Grid)sender;
        // One-shot handler: it is removed first so a later load does not re-apply stale state.
        grid.Loaded -= OnGridLoaded;
        // Reads the current value rather than the one from the change event, so the last value set
        // before load wins.
        Apply(grid, GetIsOpen(grid));
    }

    private static void Apply(Grid grid, bool isOpen)
    {
        var listColIndex = GetListColumn(grid);
        var splitterColIndex = GetSplitterColumn(grid);
        var detailColIndex = GetDetailColumn(grid);

        // Any negative or out-of-range column index turns Apply into a silent no-op instead of
        // throwing.
        if (listColIndex < 0 || splitterColIndex < 0 || detailColIndex < 0)
        {
            return;
        }
        if (listColIndex >= grid.ColumnDefinitions.Count ||
            splitterColIndex >= grid.ColumnDefinitions.Count ||
            detailColIndex >= grid.ColumnDefinitions.Count)
        {
            return;
        }

        var listCol = grid.ColumnDefinitions[listColIndex];
        var splitterCol = grid.ColumnDefinitions[splitterColIndex];
        var detailCol = grid.ColumnDefinitions[detailColIndex];

        if (isOpen)
        {
            // OPEN: restore the saved detail width (never below the minimum), show the
            // splitter, and let the list column take the remaining width.
            var saved = (double)grid.GetValue(SavedDetailWidthProperty);
            // For example, saved NaN with DetailWidth 320 gives 320, and a saved 200 with
            // DetailMinWidth 260 is raised to 260 below.
            var detailWidth = double.IsNaN(saved) || saved <= 0
                ? GetDetailWidth(grid)
                : saved;

            var minWidth = GetDetailMinWidth(grid);
            if (detailWidth < minWidth)
            {
                detailWidth = minWidth;
            }

            splitterCol.MinWidth = 0;
            splitterCol.Width = new GridLength(10); // Typical GridSplitter width
            // MinWidth is set only while open because a nonzero MinWidth would stop the column
            // from collapsing to 0.
            detailCol.MinWidth = minWidth;
            detailCol.Width = new GridLength(detailWidth, GridUnitType.Pixel);
            // Resets the list column to 1*, because a splitter drag may have left it at a fixed
            // pixel width.
            listCol.Width = new GridLength(1, GridUnitType.Star);
        }
        else
        {
            // CLOSED: snapshot the pane's last known good pixel width before collapsing,
            // so re-opening restores it; then collapse the splitter and detail columns.
            if (detailCol.ActualWidth > 0)
            {
                // Zero or non-pixel widths are not saved, so an earlier saved width is kept.
                grid.SetValue(SavedDetailWidthProperty, detailCol.ActualWidth);
            }
            else if (detailCol.Width.IsAbsolute && detailCol.Width.Value > 0)
            {
                // Not laid out yet: fall back to the declared pixel width.
                grid.SetValue(SavedDetailWidthProperty, detailCol.Width.Value);
            }

            // After a collapse both widths are 0, so a second close saves nothing and keeps the
            // earlier width.
            splitterCol.MinWidth = 0;
            splitterCol.Width = new GridLength(0);
            detailCol.MinWidth = 0;
            detailCol.Width = new GridLength(0);
            listCol.Width = new GridLength(1, GridUnitType.Star);
        }
    }
}
