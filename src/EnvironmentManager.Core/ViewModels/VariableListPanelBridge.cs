/*
 * Connects the variable list's row selection to the entry panel. SectionEntryRestorePolicy decides
 * whether to reopen the panel when the section is entered again. ListDeleteGesturePolicy decides
 * which selected rows a delete gesture may act on. Opening goes through the supplied callback. A
 * delete of one row runs the panel's own delete command, while several rows go to DeleteMany.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EnvironmentManager.Core.Infrastructure;
using EnvironmentManager.Core.Models;
using EnvironmentManager.Core.Mutations;

namespace EnvironmentManager.Core.ViewModels;

/// <summary>Applies list/selection and delete gesture policies against an <see cref="EntryPanelViewModel"/>.</summary>
public sealed class VariableListPanelBridge
{
    private readonly EntryPanelViewModel _panel;
    private readonly StageCapabilities _capabilities;
    private readonly Action<EnvironmentVariableRecord> _openFromSelectionSync;

    /// <param name="panel">Panel to update on section re-entry and from delete gestures.</param>
    /// <param name="capabilities">Row affordances from the list's capabilities.</param>
    /// <param name="openFromSelectionSync">Opens the panel from the mirrored row selection
    /// (<see cref="EntryPanelViewModel.OpenFromSelection"/>).</param>
    public VariableListPanelBridge(
        EntryPanelViewModel panel,
        StageCapabilities capabilities,
        Action<EnvironmentVariableRecord> openFromSelectionSync)
    {
        _panel = panel ?? throw new ArgumentNullException(nameof(panel));
        _capabilities = capabilities ?? throw new ArgumentNullException(nameof(capabilities));
        _openFromSelectionSync = openFromSelectionSync ?? throw new ArgumentNullException(nameof(openFromSelectionSync));
    }

    /// <summary>Applies <see cref="SectionEntryRestorePolicy"/> on section re-entry.</summary>
    public void RestoreOnSectionEnter(VariableRowViewModel? selected)
    {
        // The policy receives the selected record (or null), whether the panel is open, and the
        // capabilities. The null-forgiving access requires that the policy never answers
        // ReopenFromSelectedRow for a null selection.
        if (SectionEntryRestorePolicy.Decide(selected?.Record, _panel.IsOpen, _capabilities)
            == SectionEnterRestoreAction.ReopenFromSelectedRow)
            _openFromSelectionSync(selected!.Record);
    }

    /// <summary>Single <c>DeleteSelectedCommand</c> host; unique rows only (ctrl-repeat / odd container).</summary>
    public RelayCommand CreateDeleteSelectedCommand(Func<IReadOnlyList<VariableRowViewModel>> getSelected)
    {
        ArgumentNullException.ThrowIfNull(getSelected);

        return new RelayCommand(
            () =>
            {
                // Rows the policy rejects are dropped first, then repeated entries of the same
                // row. For example, a selection [A, A, B] where B is rejected becomes [A] and
                // takes the single-row path.
                var deletable = getSelected()
                    .Where(row => ListDeleteGesturePolicy.Decide(row.Record, _capabilities)
                        == ListDeleteDisposition.EnsureEditThenConfirmDelete)
                    .Distinct()
                    .ToList();
                // If nothing is deletable, the gesture does nothing.
                if (deletable.Count == 0) return;

                if (deletable.Count == 1)
                {
                    var row = deletable[0];
                    // The panel is reopened on the row unless it already shows delete for that
                    // row's key. The panel's delete command then runs only if it can execute.
                    if (!_panel.ShowDelete || !_panel.Targets(row.Record.Key))
                        _openFromSelectionSync(row.Record);
                    if (_panel.DeleteCommand.CanExecute(null))
                        _panel.DeleteCommand.Execute(null);
                    return;
                }

                // Two or more rows are passed as records in selection order.
                _panel.DeleteMany(deletable.Select(row => row.Record).ToList());
            },
            () => getSelected().Any(row =>
                ListDeleteGesturePolicy.Decide(row.Record, _capabilities) == ListDeleteDisposition.EnsureEditThenConfirmDelete));
    }
}
