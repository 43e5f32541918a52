using System.Collections.ObjectModel;
using System.Threading;
using EnvironmentManager.Core.Clipboard;
using EnvironmentManager.Core.Data;
using EnvironmentManager.Core.Infrastructure;
using EnvironmentManager.Core.Interaction;
using EnvironmentManager.Core.Metadata;
using EnvironmentManager.Core.Models;
using EnvironmentManager.Core.Mutations;
using EnvironmentManager.Core.Undo;

namespace EnvironmentManager.Core.ViewModels;

/// <summary>
/// Lists one scope tab at a time. _scopeRows caches every row of the active scope, and VisibleRows
/// is the subset matching the search. Both are rebuilt on every reload, so a selection is always
/// carried over by key, never by row reference.
/// </summary>
public sealed class AllVariablesViewModel : ObservableObject
{
    private readonly IEnvironmentVariableSource _source;
    private readonly IUiMetadataStore _metadata;
    private readonly Action<string> _reportStatus;
    private readonly VariableListPanelBridge _panelBridge;
    private readonly Action? _launchAdministratorEditor;
    private VariableScope _activeTab;
    private VariableRowViewModel? _selectedRow;
    /// <summary>
    /// Set while ApplyFilter clears and refills VisibleRows. The list control writes SelectedRow as
    /// its items change, and those writes must not run as user clicks that open or close the panel.
    /// </summary>
    private bool _suppressSelectionFromUi;
    private string _searchText = string.Empty;
    private List<VariableRowViewModel> _scopeRows = new();
    /// <summary>
    /// Explicit multi-selection for delete. When empty, delete falls back to SelectedRow. It is
    /// cleared on every reload because the rows it references are rebuilt.
    /// </summary>
    private IReadOnlyList<VariableRowViewModel> _selectedRows = Array.Empty<VariableRowViewModel>();

    /// <summary>Raised when any variable was create, updated, or deleted from this section.</summary>
    public event Action? EntryPanelMutated;

    /// <summary>Raised when heart favourites change so dependent caches in the shell can refresh.</summary>
    public event Action? FavouritesChanged;

    public StageCapabilities Capabilities { get; }

    public EntryPanelViewModel EntryPanel { get; }

    public ObservableCollection<VariableRowViewModel> VisibleRows { get; }

    /// <summary>The scope whose variables are listed. Changing tab first asks the entry panel to close and keeps the tab when that is declined.</summary>
    public VariableScope ActiveTab
    {
        get => _activeTab;
        set
        {
            if (value == _activeTab)
            {
                return;
            }

            // The tab only changes if the panel closed; the user may decline to discard a draft.
            // Change notifications are raised either way, so a bound tab control snaps back to the
            // kept tab.
            if (EntryPanel.TryClose())
            {
                _activeTab = value;
                ReloadRows();
            }

            OnPropertyChanged(nameof(ActiveTab));
            OnPropertyChanged(nameof(IsUserTab));
            OnPropertyChanged(nameof(IsSystemTab));
        }
    }

    public bool IsUserTab
    {
        get => ActiveTab == VariableScope.User;
        set { if (value) ActiveTab = VariableScope.User; }
    }

    public bool IsSystemTab
    {
        get => ActiveTab == VariableScope.System;
        set { if (value) ActiveTab = VariableScope.System; }
    }

    /// <summary>Variable list selection; setter runs on user list clicks only (not panel bridge).</summary>
    public VariableRowViewModel? SelectedRow
    {
        get => _selectedRow;
        set
        {
            if (_suppressSelectionFromUi)
            {
                return;
            }

            SetSelectedRow(value, fromUi: true);
        }
    }

    public bool HasVisibleRows => VisibleRows.Count > 0;

    public string EmptyStateText =>
        string.IsNullOrWhiteSpace(SearchText)
            ? (ActiveTab == VariableScope.User ? "No user variables were loaded." : "No system variables were loaded.")
            : "No variables match this search.";

    public string SearchText
    {
        get => _searchText;
        set
        {
            var previous = _searchText;
            // The previous text is passed on so that, if the user keeps a draft the new filter
            // would hide, the search can be rolled back.
            if (SetProperty(ref _searchText, value))
            {
                OnPropertyChanged(nameof(HasSearchText));
                ClearSearchCommand.RaiseCanExecuteChanged();
                ApplyFilter(restoreSearchOnCancel: previous);
            }
        }
    }

    public bool HasSearchText => !string.IsNullOrEmpty(SearchText);

    public string? DataModeBanner => _source.DataModeBanner;

    public bool HasDataModeBanner => !string.IsNullOrWhiteSpace(DataModeBanner);

    public RelayCommand OpenAddVariableCommand { get; }

    public RelayCommand OpenAddApiTokenCommand { get; }

    public RelayCommand RefreshCommand { get; }

    public RelayCommand ClearSearchCommand { get; }

    public RelayCommand DeleteSelectedCommand { get; }

    public RelayCommand OpenAdministratorEditorCommand { get; }

    public AllVariablesViewModel(
        IEnvironmentVariableSource source,
        StageCapabilities capabilities,
        IUiMetadataStore metadata,
        IClipboardService clipboard,
        IEnvironmentVariableMutator mutator,
        IUserInteraction interaction,
        IUndoService? undo = null,
        Action<string>? reportStatus = null,
        Action? launchAdministratorEditor = null)
    {
        _source = source ?? throw new ArgumentNullException(nameof(source));
        Capabilities = capabilities ?? throw new ArgumentNullException(nameof(capabilities));
        _metadata = metadata ?? throw new ArgumentNullException(nameof(metadata));
        ArgumentNullException.ThrowIfNull(clipboard);
        ArgumentNullException.ThrowIfNull(mutator);
        ArgumentNullException.ThrowIfNull(interaction);
        var undoService = undo ?? NullUndoService.Instance;
        _reportStatus = reportStatus ?? (_ => { });
        _launchAdministratorEditor = launchAdministratorEditor;

        EntryPanel = new EntryPanelViewModel(
            capabilities,
            source,
            mutator,
            clipboard,
            interaction,
            metadata,
            undoService,
            () =>
            {
                // Rows are reloaded before EntryPanelMutated, so listeners see the updated list.
                ReloadRows();
                EntryPanelMutated?.Invoke();
            },
            _reportStatus);

        _panelBridge = new VariableListPanelBridge(
            EntryPanel,
            Capabilities,
            record => EntryPanel.OpenFromSelection(record));

        VisibleRows = new ObservableCollection<VariableRowViewModel>();
        ReloadRows();

        OpenAddVariableCommand = new RelayCommand(OpenAddVariable);
        OpenAddApiTokenCommand = new RelayCommand(OpenAddApiToken);
        RefreshCommand = new RelayCommand(Refresh);
        ClearSearchCommand = new RelayCommand(ClearSearch, () => HasSearchText);
        DeleteSelectedCommand = _panelBridge.CreateDeleteSelectedCommand(GetDeleteSelection);
        OpenAdministratorEditorCommand = new RelayCommand(
            () => _launchAdministratorEditor?.Invoke(),
            () => Capabilities.CanOpenAdministratorEditor);
    }

    public void ClearSearch() => SearchText = string.Empty;

    public void Refresh()
    {
        _source.Refresh();
        ReloadRows();
        // The source's own status message, when present, replaces the generic text.
        _reportStatus(_source.StatusMessage ?? "Variables refreshed.");
    }

    /// <summary>Reload the variable list from the backing source (e.g. after toggling from My variables).</summary>
    public void ReloadFromSource() => ReloadRows();

    public bool TryCloseEntryPanel() => EntryPanel.TryClose();

    public void SetSelectedRows(IEnumerable<VariableRowViewModel>? rows)
    {
        // Copied to a list, so later changes to the caller's sequence do not alter the delete set.
        // A null argument clears the selection.
        _selectedRows = rows?.ToList() ?? new List<VariableRowViewModel>();
        DeleteSelectedCommand.RaiseCanExecuteChanged();
    }

    /// <summary>Called when this section becomes active (e.g. from shell navigation).</summary>
    public void OnSectionEntered() => _panelBridge.RestoreOnSectionEnter(SelectedRow);

    /// <summary>Open the entry panel for the currently selected row (double-click, Ctrl+E).</summary>
    public void ActivateSelectedRow()
    {
        if (SelectedRow == null)
        {
            return;
        }

        OpenPanelFromSelection(SelectedRow.Record);
    }

    public void SetSelectedRow(VariableRowViewModel? row, bool fromUi)
    {
        if (ReferenceEquals(_selectedRow, row))
        {
            // Clicking the already-selected row reopens the panel when it was closed or is showing
            // something else, such as an add draft.
            if (fromUi && row is not null && !EntryPanel.Targets(row.Record.Key))
            {
                OpenPanelFromSelection(row.Record);
            }

            return;
        }

        if (fromUi && EntryPanel.IsOpen)
        {
            // The panel already shows this variable, so there is no draft to lose and no prompt.
            if (row is not null && EntryPanel.Targets(row.Record.Key))
            {
                // Same draft; allow selection without prompting.
            }
            else if (!EntryPanel.TryClose())
            {
                // The user kept the draft. _selectedRow stays unchanged, and the notification
                // makes the list revert its highlight.
                OnPropertyChanged(nameof(SelectedRow));
                return;
            }
        }

        SetProperty(ref _selectedRow, row, nameof(SelectedRow));

        if (fromUi && row is not null && !EntryPanel.Targets(row.Record.Key))
        {
            OpenPanelFromSelection(row.Record);
        }
    }

    private void OpenPanelFromSelection(EnvironmentVariableRecord record)
    {
        var context = SynchronizationContext.Current;
        // The dispatcher context is matched by type name, so this library references no UI
        // framework type. Under it, opening is posted to run after the current selection change
        // finishes.
        if (context is not null &&
            string.Equals(context.GetType().Name, "DispatcherSynchronizationContext", StringComparison.Ordinal))
        {
            context.Post(_ => EntryPanel.OpenFromSelection(record), null);
            return;
        }

        EntryPanel.OpenFromSelection(record);
    }

    private void OpenAddVariable()
    {
        EntryPanel.OpenAddVariable(ActiveTab);
        // Clears the selection with fromUi false, so it does not reopen a panel over the add draft
        // just opened.
        SetSelectedRow(null, fromUi: false);
    }

    private void OpenAddApiToken()
    {
        EntryPanel.OpenAddApiToken(ActiveTab);
        SetSelectedRow(null, fromUi: false);
    }

    private IReadOnlyList<VariableRowViewModel> GetDeleteSelection()
    {
        // Multi-selection takes precedence over the single SelectedRow.
        if (_selectedRows.Count > 0)
        {
            return _selectedRows;
        }

        return SelectedRow is null
            ? Array.Empty<VariableRowViewModel>()
            : new[] { SelectedRow };
    }

    private void ReloadRows()
    {
        // New row objects are created each time, which is why ApplyFilter reselects by key.
        _scopeRows = _source.GetVariables()
            .Where(record => record.Scope == ActiveTab)
            .Select(CreateRow)
            .ToList();
        _selectedRows = Array.Empty<VariableRowViewModel>();
        ApplyFilter();
    }

    private VariableRowViewModel CreateRow(EnvironmentVariableRecord record) =>
        new(record, _metadata, message =>
        {
            _reportStatus(message);
            // A star change moves the row in or out of My variables; re-read so both lists agree.
            if (message is not null &&
                (message.Contains("Favourited", StringComparison.Ordinal) ||
                 message.Contains("favourites", StringComparison.OrdinalIgnoreCase)))
            {
                // This rebuilds every row, including the one whose callback is running.
                _source.Refresh();
                ReloadRows();
                FavouritesChanged?.Invoke();
            }
        });

    private void ApplyFilter(string? restoreSearchOnCancel = null)
    {
        // Remembered by key because the row objects may be new after a reload.
        var priorOpenKey = _selectedRow?.Record.Key;

        _suppressSelectionFromUi = true;
        try
        {
            VisibleRows.Clear();
            foreach (var row in _scopeRows.Where(MatchesSearch))
            {
                VisibleRows.Add(row);
            }

            // The panel's target was filtered out, so the panel must close. If the user keeps the
            // draft, the previous search is restored so the target row stays listed and selected.
            if (EntryPanel.OpenTargetKey is { } target &&
                VisibleRows.All(r => !r.Record.Key.Equals(target)))
            {
                if (!EntryPanel.TryClose())
                {
                    if (restoreSearchOnCancel is not null)
                    {
                        // The field is written directly. Going through the SearchText setter would
                        // re-enter ApplyFilter.
                        _searchText = restoreSearchOnCancel;
                        OnPropertyChanged(nameof(SearchText));
                        OnPropertyChanged(nameof(HasSearchText));
                        ClearSearchCommand.RaiseCanExecuteChanged();
                    }

                    // Without a search to restore, as on a reload, this refill yields the same
                    // rows. The panel then stays open on a target that is not listed, and no row
                    // is selected.
                    VisibleRows.Clear();
                    foreach (var row in _scopeRows.Where(MatchesSearch))
                    {
                        VisibleRows.Add(row);
                    }

                    priorOpenKey = EntryPanel.OpenTargetKey;
                }
            }

            var nextSelection = priorOpenKey is { } key
                ? VisibleRows.FirstOrDefault(r => r.Record.Key.Equals(key))
                : null;

            // fromUi is false, so restoring the selection never prompts or opens the panel.
            SetSelectedRow(nextSelection, fromUi: false);
        }
        finally
        {
            _suppressSelectionFromUi = false;
        }

        OnPropertyChanged(nameof(HasVisibleRows));
        OnPropertyChanged(nameof(EmptyStateText));
    }

    private bool MatchesSearch(VariableRowViewModel row)
    {
        // A whitespace-only search shows every row, yet HasSearchText still counts it as a search,
        // so Clear stays enabled.
        if (string.IsNullOrWhiteSpace(SearchText))
        {
            return true;
        }

        return row.Name.Contains(SearchText, StringComparison.OrdinalIgnoreCase)
            || (!row.Record.IsUnsupported
                && row.Record.Value.Contains(SearchText, StringComparison.OrdinalIgnoreCase));
    }
}
