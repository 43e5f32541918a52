/*
 * Code-behind for the My Variables list that keeps a MyVariablesViewModel's selected rows in step
 * with the ListView and activates a row when the user presses or double-clicks the row that is
 * already selected.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EnvironmentManager.Core.Models;
using EnvironmentManager.Core.ViewModels;

namespace EnvironmentManager.Views;

/// <summary>
/// Right-side panel for the My Variables shell tab.
/// </summary>
public partial class MyVariablesView
{
    public MyVariablesView()
    {
        InitializeComponent();
    }

    private void VariableList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not ListView list 
            || DataContext is not MyVariablesViewModel vm)
        {
            return;
        }

        // Items of other types are filtered out by OfType before the selection reaches the view
        // model.
        vm.SetSelectedRows(list.SelectedItems.OfType<VariableRowViewModel>());
    }

    private void OnListPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        TryActivateSameSelectedRow(sender, e.OriginalSource as DependencyObject);
    }

    private void OnListMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        TryActivateSameSelectedRow(sender, e.OriginalSource as DependencyObject);
    }

    private void TryActivateSameSelectedRow(object sender, DependencyObject? source)
    {
        // Any missing piece, an open entry panel or an empty selection ends the check without
        // activating.
        if (sender is not ListView
            || DataContext is not MyVariablesViewModel vm
            || vm.EntryPanel.IsOpen
            || vm.SelectedRow is null
            || source is null)
        {
            return;
        }

        var item = FindAncestor<ListViewItem>(source);
        // A press on the element of another row, or outside any row, is ignored; only the
        // currently selected row's item passes this reference comparison.
        if (item is null || !ReferenceEquals(item.DataContext, vm.SelectedRow))
        {
            return;
        }

        vm.ActivateSelectedRow();
    }
}
