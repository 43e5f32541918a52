/*
 * Code-behind for the PATH list panel. It sizes the folder column, mirrors list selection into a
 * PathEditorViewModel, sends Delete from the folder text box to it, and runs drag-to-reorder. A
 * drag goes in a fixed order: a move with the left button down arms a row, a later move past the
 * system drag distance asks the view model to begin and starts a blocking DoDragDrop, DragOver and
 * Drop feed insert indexes, and Drop's commit result decides whether the drag is then cancelled.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using EnvironmentManager.Core.Models;
using EnvironmentManager.Core.ViewModels;

namespace EnvironmentManager.Views;

/// <summary>
/// Right-side panel for the PATH editor tab.
/// </summary>
public partial class PathEditorView
{
    /// <summary>
    /// Taken with GetPosition(null), the same reference used by the later threshold test, so the
    /// two points are comparable.
    /// </summary>
    private Point _dragStart;
    /// <summary>
    /// Row armed for dragging; null means no gesture is in progress.
    /// </summary>
    private PathEntryRowViewModel? _dragRow;
    /// <summary>
    /// Set by Drop from the view model's commit result and read after DoDragDrop returns.
    /// </summary>
    private bool _dragCommitted;

    public PathEditorView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Keeps the folder column flush with the list's viewing area so it
    /// does not sit behind the vertical scroll bar.
    /// </summary>
    private void PathFolderList_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Needs a button column and a folder column, and a list that has been laid out.
        if (sender is not ListView list 
            || list.View is not GridView grid 
            || grid.Columns.Count < 2 
            || list.ActualWidth <= 0)
        {
            return;
        }

        // Before layout the column's ActualWidth can be 0, so its declared width is used instead.
        var buttonWidth = grid.Columns[0].ActualWidth;
        if (buttonWidth <= 0)
        {
            buttonWidth = grid.Columns[0].Width;
        }

        // Example: a 400-wide list with 1-pixel borders, a 32-wide button column and a visible
        // 17-wide scroll bar gives 400 - 32 - 19 = 349 for the folder column.
        var horizontalChrome = list.BorderThickness.Left + list.BorderThickness.Right;
        var scrollViewer = FindDescendant<ScrollViewer>(list);
        if (scrollViewer is { ComputedVerticalScrollBarVisibility: Visibility.Visible })
        {
            horizontalChrome += SystemParameters.VerticalScrollBarWidth;
        }

        var folderWidth = list.ActualWidth - buttonWidth - horizontalChrome;
        // A list too narrow for the chrome leaves the column width unchanged.
        if (folderWidth <= 0)
        {
            return;
        }

        grid.Columns[1].Width = folderWidth;
    }

    private void PathList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not ListView list 
            || DataContext is not PathEditorViewModel vm)
        {
            return;
        }

        // Cast, unlike OfType, throws if any selected item is not a PathEntryRowViewModel.
        var selectedRows = list.SelectedItems
            .Cast<PathEntryRowViewModel>()
            .ToList();
        vm.SyncSelectionFromList(selectedRows, list.SelectedItem as PathEntryRowViewModel);

        // Focus moves only for a single editable selection and not during a drag; Input priority
        // runs it after pending binding and render work queued at higher priority.
        if (selectedRows.Count == 1
            && vm.HasSelection
            && !vm.IsFolderTextReadOnly
            && !vm.IsDraggingEntry)
        {
            Dispatcher.BeginInvoke(
                DispatcherPriority.Input,
                FocusSelectedFolderTextBox);
        }
    }

    private void SelectedFolder_OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Delete || DataContext is not PathEditorViewModel vm)
        {
            return;
        }

        // Full selection means every character is selected; an empty box counts as fully selected
        // because 0 equals 0.
        var fullSelection = sender is TextBox box
            && box.SelectionLength == box.Text.Length;
        var context = new PathDeleteKeyContext(PathDeleteFocusTarget.FolderEditor, fullSelection);
        // The key is marked handled only when the view model takes it, so otherwise the text box
        // deletes text as usual.
        if (vm.TryHandleDeleteKey(context))
        {
            e.Handled = true;
        }
    }

    private void PathList_OnPreviewMouseMove(object sender, MouseEventArgs e)
    {
        if (sender is not ListView list)
        {
            return;
        }

        // Releasing the button disarms any armed row without starting a drag.
        if (e.LeftButton != MouseButtonState.Pressed)
        {
            _dragRow = null;
            return;
        }

        // Moves over a scroll bar, such as dragging its thumb, disarm so scrolling is not read as
        // a row drag.
        if (PathListDragHitTest.IsScrollChrome(e.OriginalSource as DependencyObject))
        {
            _dragRow = null;
            return;
        }

        // The first qualifying move only arms the drag and records its start; read-only folder
        // text prevents arming.
        if (_dragRow is null)
        {
            if (DataContext is not PathEditorViewModel vm || vm.IsFolderTextReadOnly)
            {
                return;
            }

            var row = GetRowAt(list, e.GetPosition(list));
            if (!PathListDragHitTest.CanArmRowDrag(e.OriginalSource as DependencyObject, row))
            {
                return;
            }

            _dragStart = e.GetPosition(null);
            _dragRow = row;
            return;
        }

        var position = e.GetPosition(null);
        // The move stays a click until the pointer passes the system minimum on at least one axis.
        if (Math.Abs(position.X - _dragStart.X) < SystemParameters.MinimumHorizontalDragDistance
            && Math.Abs(position.Y - _dragStart.Y) < SystemParameters.MinimumVerticalDragDistance)
        {
            return;
        }

        if (DataContext is not PathEditorViewModel dragVm)
        {
            _dragRow = null;
            return;
        }

        // If the view model refuses to begin, the gesture is dropped.
        if (!dragVm.BeginPathDrag(_dragRow))
        {
            _dragRow = null;
            return;
        }

        _dragCommitted = false;
        // DoDragDrop blocks until the drop ends; DragOver and Drop run meanwhile, and Drop sets
        // _dragCommitted.
        var effect = DragDrop.DoDragDrop(sender as DependencyObject, _dragRow, DragDropEffects.Move);
        // Cancels unless Drop committed and an effect was returned; dropping outside the list
        // leaves _dragCommitted false.
        if (!_dragCommitted || effect == DragDropEffects.None)
        {
            dragVm.CancelPathDrag();
        }

        // Both fields are cleared so the next move starts a new gesture.
        _dragRow = null;
        _dragCommitted = false;
    }

    private void PathList_OnDragOver(object sender, DragEventArgs e)
    {
        // Only a dragged PathEntryRowViewModel is accepted; anything else shows no drop effect.
        if (DataContext is not PathEditorViewModel vm
            || !e.Data.GetDataPresent(typeof(PathEntryRowViewModel))
            || sender is not ListView list)
        {
            e.Effects = DragDropEffects.None;
            e.Handled = true;
            return;
        }

        e.Effects = DragDropEffects.Move;
        e.Handled = true;

        var position = e.GetPosition(list);
        // A negative index, from an empty list, leaves the insert position unchanged.
        var index = GetInsertIndex(list, position);
        if (index >= 0)
        {
            vm.UpdatePathDragInsert(index);
        }
    }

    private void PathList_OnDrop(object sender, DragEventArgs e)
    {
        if (DataContext is not PathEditorViewModel vm
            || !e.Data.GetDataPresent(typeof(PathEntryRowViewModel))
            || sender is not ListView list)
        {
            return;
        }

        var position = e.GetPosition(list);
        var index = GetInsertIndex(list, position);
        if (index >= 0)
        {
            vm.UpdatePathDragInsert(index);
        }

        // Hands the commit result to the drag loop in the mouse-move handler.
        _dragCommitted = vm.CommitPathDrag();
        e.Handled = true;
    }

    private void FocusSelectedFolderTextBox()
    {
        // The box is found by its automation name, so the markup must keep that exact name.
        var box = FindDescendantByAutomationName<TextBox>(this, "Selected PATH folder");
        // Focus runs later than selection, so a box hidden or made read-only in between is
        // skipped.
        if (box is null || !box.IsVisible || box.IsReadOnly)
        {
            return;
        }

        box.Focus();
        box.SelectAll();
    }

    private static int GetInsertIndex(ListView list, Point position)
    {
        var row = GetRowAt(list, position);
        if (row is null)
        {
            // A point over no row, such as space below the last item, targets the last index; for
            // example, 5 items give 4, and an empty list gives -1.
            return list.Items.Count > 0 ? list.Items.Count - 1 : -1;
        }

        return list.Items.IndexOf(row);
    }

    private static PathEntryRowViewModel? GetRowAt(ListView list, Point position)
    {
        // Walks up visual parents from the hit element to the first ListViewItem; its DataContext
        // is the row, or null if it is not a PathEntryRowViewModel.
        var hit = list.InputHitTest(position) as DependencyObject;
        while (hit is not null)
        {
            if (hit is ListViewItem item)
            {
                return item.DataContext as PathEntryRowViewModel;
            }

            hit = VisualTreeHelper.GetParent(hit);
        }

        return null;
    }
}
