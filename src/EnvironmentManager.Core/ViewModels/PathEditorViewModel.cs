/*
 * Backs a PATH editor for one scope at a time, holding a working copy in a PathWorkingDocument and
 * mirroring its folders into Entries as reusable row view models. Each edit route (folder text,
 * raw text, add, browse, move, remove, drag, session undo and redo) changes the document first. It
 * then calls RebuildEntries to resync rows and selection, and RaiseDirtyAndCommands so bindings
 * and command states refresh. Moves and committed drags are recorded in SessionHistory, while
 * other edits clear it. Saving sends the working text with a baseline to the path mutator, accepts
 * the read-back value and pushes an undoable PathChangedAction; scope switches, refreshes and
 * leaving ask before dropping unsaved edits.
 */
using System.Collections.ObjectModel;
using EnvironmentManager.Core.Data;
using EnvironmentManager.Core.Infrastructure;
using EnvironmentManager.Core.Interaction;
using EnvironmentManager.Core.Models;
using EnvironmentManager.Core.Mutations;
using EnvironmentManager.Core.Path;
using EnvironmentManager.Core.Undo;

namespace EnvironmentManager.Core.ViewModels;

public sealed class PathEditorViewModel : ObservableObject
{
    /// <summary>
    /// Supplies PATH snapshots per scope, refresh, status text and the data mode banner; it is
    /// re-read after refreshes and saves.
    /// </summary>
    private readonly IEnvironmentVariableSource _source;
    private readonly IPathMutator _pathMutator;
    private readonly IFolderBrowser _folderBrowser;
    private readonly IUserInteraction _interaction;
    private readonly IUndoService _undo;
    /// <summary>
    /// Status sink; a no-op lambda replaces a missing one so calls need no null check.
    /// </summary>
    private readonly Action<string> _reportStatus;
    /// <summary>
    /// Optional callback, invoked only after a successful save.
    /// </summary>
    private readonly Action? _onMutated;

    private VariableScope _activeScope;
    private PathEntryRowViewModel? _selectedEntry;
    /// <summary>
    /// Set while a selection change copies a row's folder into SelectedFolderText, so that setter
    /// does not write the same text back into the document as an edit.
    /// </summary>
    private bool _suppressFolderTextSync;
    /// <summary>
    /// Working copy of the active scope's PATH with baseline and working raw text; replaced on
    /// every reload.
    /// </summary>
    private PathWorkingDocument _document;
    private bool _isListMode = true;
    /// <summary>
    /// Multi-selection from the list; when it holds one row or none, SelectedEntry alone decides
    /// what is selected.
    /// </summary>
    private IReadOnlyList<PathEntryRowViewModel> _selectedEntries = Array.Empty<PathEntryRowViewModel>();
    private string _selectedFolderText = string.Empty;
    /// <summary>
    /// Non-null only between BeginPathDrag and a commit or cancel.
    /// </summary>
    private PathDragSession? _dragSession;

    public PathEditorViewModel(
        IEnvironmentVariableSource source,
        StageCapabilities capabilities,
        IPathMutator? pathMutator = null,
        IFolderBrowser? folderBrowser = null,
        IUserInteraction? interaction = null,
        IUndoService? undo = null,
        Action<string>? reportStatus = null,
        Action? onMutated = null)
    {
        // Only source and capabilities are required; other services fall back to default
        // instances, so later calls never test them for null.
        _source = source ?? throw new ArgumentNullException(nameof(source));
        Capabilities = capabilities ?? throw new ArgumentNullException(nameof(capabilities));
        _pathMutator = pathMutator ?? DisabledUserPathMutator.Instance;
        _folderBrowser = folderBrowser ?? NullFolderBrowser.Instance;
        _interaction = interaction ?? new AlwaysConfirmUserInteraction();
        _undo = undo ?? NullUndoService.Instance;
        _reportStatus = reportStatus ?? (_ => { });
        _onMutated = onMutated;
        Entries = new ObservableCollection<PathEntryRowViewModel>();
        SessionHistory = new PathSessionHistory();
        // Built from the User PATH so the field is never null; ReloadFromSource at the end
        // replaces it with the active scope's PATH.
        _document = new PathWorkingDocument(source.GetPath(VariableScope.User));

        SelectUserPathCommand = new RelayCommand(() => TryChangeScope(VariableScope.User));
        SelectSystemPathCommand = new RelayCommand(() => TryChangeScope(VariableScope.System));
        ShowListModeCommand = new RelayCommand(() => IsListMode = true);
        ShowRawModeCommand = new RelayCommand(() => IsListMode = false);
        // Mutating commands use predicates built on CanMutateOutsideDrag, so they are disabled
        // during a drag; RaiseMutationCommands re-queries them.
        AddFolderCommand = new RelayCommand(AddFolder, CanMutateOutsideDrag);
        BrowseCommand = new RelayCommand(BrowseForSelectedOrAdd, CanMutateOutsideDrag);
        MoveUpCommand = new RelayCommand(MoveUp, CanMoveUp);
        MoveDownCommand = new RelayCommand(MoveDown, CanMoveDown);
        RemoveEntryCommand = new RelayCommand(RemoveSelected, CanRemove);
        SavePathCommand = new RelayCommand(SavePath, CanSave);
        DiscardChangesCommand = new RelayCommand(DiscardChanges, () => CanMutateOutsideDrag() && IsDirty);
        RefreshCommand = new RelayCommand(Refresh);

        ReloadFromSource(preserveSelection: false);
    }

    public StageCapabilities Capabilities { get; }

    public ObservableCollection<PathEntryRowViewModel> Entries { get; }

    public PathSessionHistory SessionHistory { get; }

    public bool IsDraggingEntry => _dragSession?.IsActive == true;

    public bool HasEntries => Entries.Count > 0;

    public string EmptyStateText => "No PATH entries were loaded for this scope.";

    public VariableScope ActiveScope
    {
        get => _activeScope;
        set => TryChangeScope(value);
    }

    public int ActiveScopeIndex
    {
        // Maps scope to a selector index: 0 for User, 1 for anything else; the setter maps 1 to
        // System and every other value to User.
        get => ActiveScope == VariableScope.User ? 0 : 1;
        set
        {
            var target = value == 1 ? VariableScope.System : VariableScope.User;
            TryChangeScope(target);
        }
    }

    public bool IsUserPath => ActiveScope == VariableScope.User;

    public bool IsSystemPath => ActiveScope == VariableScope.System;

    public string ScopeHelpText
    {
        get
        {
            if (!IsUserPath)
            {
                return "System PATH requires the administrator editor.";
            }

            return Capabilities.CanMutatePath
                ? "Edit folders below, then Save PATH. Exact order, empty entries and references are preserved."
                : "Read-only here. User PATH editing arrives in Stage 4.";
        }
    }

    public bool IsListMode
    {
        get => _isListMode;
        set
        {
            // Raised only on a real change; HasSelection depends on list mode, so it is re-raised
            // with IsRawMode.
            if (SetProperty(ref _isListMode, value))
            {
                OnPropertyChanged(nameof(IsRawMode));
                OnPropertyChanged(nameof(HasSelection));
            }
        }
    }

    public bool IsRawMode => !IsListMode;

    public string RawText
    {
        get => _document.WorkingRaw;
        set
        {
            // Read-only scopes ignore writes, and equal text (null counted as empty) is a no-op so
            // a binding echoing the value leaves history alone.
            if (!CanMutateActivePath()) { return; }
            if (string.Equals(_document.WorkingRaw, value ?? string.Empty, StringComparison.Ordinal)) { return; }
            // Raw text edits are not recorded, so session history is cleared before the document
            // changes.
            ClearSessionHistory();
            _document.SetRaw(value ?? string.Empty);
            // -1 selects the first row after the rebuild, or nothing when the list is empty.
            RebuildEntries(selectIndex: -1);
            RaiseDirtyAndCommands();
        }
    }

    public bool IsRawTextReadOnly => !CanMutateActivePath();

    public bool IsFolderTextReadOnly => !CanMutateActivePath();

    public bool HasDuplicates => Entries.Any(entry => entry.IsDuplicate);

    public string DuplicateWarning
    {
        get
        {
            if (!HasDuplicates)
            {
                return string.Empty;
            }

            // Only the first duplicate row is reported, however many exist.
            var duplicate = Entries.First(entry => entry.IsDuplicate);
            return $"Duplicate entry found. Entry {duplicate.Index} matches entry {duplicate.Entry.DuplicateOfIndex}. Remove it if it is not needed.";
        }
    }

    public PathEntryRowViewModel? SelectedEntry
    {
        get => _selectedEntry;
        set
        {
            if (SetProperty(ref _selectedEntry, value))
            {
                // Clearing the selection empties the multi-selection; a new row replaces a
                // selection of at most one, while a larger set from SyncSelectionFromList is kept.
                if (value is null)
                {
                    _selectedEntries = Array.Empty<PathEntryRowViewModel>();
                }
                else if (_selectedEntries.Count <= 1)
                {
                    _selectedEntries = new[] { value };
                }

                // Copies the row's folder into the editor text without the SelectedFolderText
                // setter treating it as an edit.
                _suppressFolderTextSync = true;
                SelectedFolderText = value?.Folder ?? string.Empty;
                _suppressFolderTextSync = false;
                OnPropertyChanged(nameof(HasSelection));
                OnPropertyChanged(nameof(SelectedEntryTitle));
                OnPropertyChanged(nameof(SelectedEntries));
                RaiseMutationCommands();
            }
        }
    }

    public IReadOnlyList<PathEntryRowViewModel> SelectedEntries =>
        _selectedEntries.Count > 0 ? _selectedEntries : SelectedEntry is null ? Array.Empty<PathEntryRowViewModel>() : new[] { SelectedEntry };

    public bool HasSelection => SelectedEntry is not null && IsListMode;

    public string SelectedEntryTitle => SelectedEntry is null ? string.Empty : $"Entry {SelectedEntry.Index}";

    public string SelectedFolderText
    {
        get => _selectedFolderText;
        set
        {
            // The text is stored even when it won't reach the document, so the editor keeps what
            // was typed.
            if (!SetProperty(ref _selectedFolderText, value ?? string.Empty))
            {
                return;
            }

            // Only a user edit of a selected row in a mutable scope reaches the document.
            if (_suppressFolderTextSync || SelectedEntry is null || !CanMutateActivePath())
            {
                return;
            }

            // Row Index is 1-based, so row 1 is document index 0; an index outside the document,
            // such as from a stale row, is ignored.
            var index = SelectedEntry.Index - 1;
            if (index < 0 || index >= _document.Folders.Count)
            {
                return;
            }

            // Unchanged text leaves history and dirty state untouched.
            if (string.Equals(_document.Folders[index], _selectedFolderText, StringComparison.Ordinal))
            {
                return;
            }

            ClearSessionHistory();
            _document.SetFolder(index, _selectedFolderText);
            // Rebuilding at the same index keeps the edited row selected.
            RebuildEntries(index);
            RaiseDirtyAndCommands();
        }
    }

    /// <summary>
    /// A scope that can't be mutated never reports dirty, so save, discard and the leave prompts
    /// stay inactive there.
    /// </summary>
    public bool IsDirty => CanMutateActivePath() && _document.IsDirty;

    public bool ShowUnsavedCue => IsDirty;

    public string? DataModeBanner => _source.DataModeBanner;

    public bool HasDataModeBanner => !string.IsNullOrWhiteSpace(_source.DataModeBanner);

    public string? UnavailableReason
    {
        get
        {
            if (!IsSystemPath)
            {
                // Non-System scopes report the capability's own reason, which may be null.
                return Capabilities.UnavailableReason;
            }

            return "System PATH requires elevation. Use Open administrator editor from All variables.";
        }
    }

    public RelayCommand SelectUserPathCommand { get; }

    public RelayCommand SelectSystemPathCommand { get; }

    public RelayCommand ShowListModeCommand { get; }

    public RelayCommand ShowRawModeCommand { get; }

    public RelayCommand AddFolderCommand { get; }

    public RelayCommand BrowseCommand { get; }

    public RelayCommand MoveUpCommand { get; }

    public RelayCommand MoveDownCommand { get; }

    public RelayCommand RemoveEntryCommand { get; }

    public RelayCommand SavePathCommand { get; }

    public RelayCommand DiscardChangesCommand { get; }

    public RelayCommand RefreshCommand { get; }

    /// <summary>List view syncs multi-select after the user changes the ListView selection.</summary>
    public void SyncSelectionFromList(IReadOnlyList<PathEntryRowViewModel> selected, PathEntryRowViewModel? primary)
    {
        ArgumentNullException.ThrowIfNull(selected);
        // Stores the list's selection; one row or none goes through the SelectedEntry setter,
        // while several rows set the primary's backing field directly and repeat the setter's
        // folder-text copy and notifications.
        _selectedEntries = selected.ToList();
        OnPropertyChanged(nameof(SelectedEntries));
        if (selected.Count <= 1)
        {
            SelectedEntry = primary ?? selected.FirstOrDefault();
            RaiseMutationCommands();
            return;
        }

        if (!ReferenceEquals(_selectedEntry, primary))
        {
            SetProperty(ref _selectedEntry, primary, nameof(SelectedEntry));
            _suppressFolderTextSync = true;
            SelectedFolderText = primary?.Folder ?? string.Empty;
            _suppressFolderTextSync = false;
            OnPropertyChanged(nameof(HasSelection));
            OnPropertyChanged(nameof(SelectedEntryTitle));
        }

        RaiseMutationCommands();
    }

    public bool TryHandleDeleteKey(PathDeleteKeyContext context)
    {
        // The policy decides from the key context, mutability and selection size; only the two
        // removal outcomes are acted on, and false means the key was not handled here.
        var disposition = PathDeleteGesturePolicy.Decide(context, CanMutateActivePath(), SelectedEntries.Count);
        if (disposition is not (PathDeleteDisposition.RemoveEntries or PathDeleteDisposition.RemoveFolderEditorSelectionThenEdit))
        {
            return false;
        }

        RemoveSelected();
        return true;
    }

    public void Refresh()
    {
        // A declined prompt leaves everything, unsaved edits included, as it was.
        if (IsDirty && !_interaction.ConfirmDiscardUnsaved())
        {
            return;
        }

        // The source is refreshed before reloading so a fresh snapshot is read; the selected
        // position is kept.
        _source.Refresh();
        ClearSessionHistory();
        ReloadFromSource(preserveSelection: true);
        // A fixed message is used when the source reports none.
        _reportStatus(_source.StatusMessage ?? "PATH refreshed.");
    }

    public bool TryDiscardOrLeave()
    {
        // True means the caller may go on: nothing was unsaved, or the user agreed to discard.
        if (!IsDirty)
        {
            return true;
        }

        if (!_interaction.ConfirmDiscardUnsaved())
        {
            return false;
        }

        DiscardChanges();
        return true;
    }

    public void MoveEntry(int fromZeroBased, int toZeroBased)
    {
        // Indices are zero-based; out-of-range or equal indices, read-only scopes and active drags
        // are ignored by ApplyWorkingMove.
        ApplyWorkingMove(fromZeroBased, toZeroBased, recordHistory: true);
    }

    public bool UndoSessionEdit()
    {
        // Session undo and redo are refused during a drag, since rows are then reordered apart
        // from the document.
        if (IsDraggingEntry)
        {
            return false;
        }

        if (!SessionHistory.TryUndo(out var previous))
        {
            return false;
        }

        // Applies the raw text carried by the returned edit, keeping the selected position where
        // it still exists.
        ApplySessionRaw(previous.AfterRaw);
        return true;
    }

    public bool RedoSessionEdit()
    {
        if (IsDraggingEntry)
        {
            return false;
        }

        if (!SessionHistory.TryRedo(out var next))
        {
            return false;
        }

        ApplySessionRaw(next.AfterRaw);
        return true;
    }

    public bool BeginPathDrag(PathEntryRowViewModel? row)
    {
        // Arming fails for a read-only scope, a null row, a row no longer in Entries, or while
        // another drag is active.
        if (!CanMutateActivePath() || row is null || IsDraggingEntry)
        {
            return false;
        }

        var origin = Entries.IndexOf(row);
        if (origin < 0)
        {
            return false;
        }

        // The session keeps the row and its origin so a cancel can restore the selection there.
        _dragSession = PathDragSession.Arm(row, origin);
        OnPropertyChanged(nameof(IsDraggingEntry));
        RaiseMutationCommands();
        return true;
    }

    public void UpdatePathDragInsert(int insertZeroBased)
    {
        if (_dragSession is null || !_dragSession.IsActive)
        {
            return;
        }

        // Positions outside the current rows are ignored, so a row can't be dropped past the list
        // end.
        if (insertZeroBased < 0 || insertZeroBased >= Entries.Count)
        {
            return;
        }

        var current = _dragSession.CurrentIndex;
        // At the row's current position only BeginDragging is called on the session; no row moves.
        if (current == insertZeroBased)
        {
            _dragSession.BeginDragging();
            return;
        }

        // Only the visible rows move during a drag; the document changes only in CommitPathDrag.
        // Example: dragging row 2 to position 4 moves Entries[1] to Entries[3] and renumbers rows
        // 1 to 4.
        Entries.Move(current, insertZeroBased);
        _dragSession.SetCurrentIndex(insertZeroBased);
        RefreshDisplayIndices();
        SelectedEntry = Entries[insertZeroBased];
    }

    public bool CommitPathDrag()
    {
        if (_dragSession is null || !_dragSession.IsActive)
        {
            return false;
        }

        // Commit returns a move or null; the session is dropped either way.
        var move = _dragSession.Commit();
        _dragSession = null;
        OnPropertyChanged(nameof(IsDraggingEntry));

        // Without a move the document is untouched; rows are only renumbered.
        if (move is null)
        {
            RefreshDisplayIndices();
            RaiseMutationCommands();
            return false;
        }

        var before = _document.WorkingRaw;
        _document.Move(move.Value.FromIndex, move.Value.ToIndex);
        // Unlike folder, raw, add and remove edits, a committed drag is recorded in SessionHistory
        // with the raw text before and after.
        SessionHistory.Push(PathSessionEdit.Capture(before, _document.WorkingRaw));
        RebuildEntries(move.Value.ToIndex);
        RaiseDirtyAndCommands();
        return true;
    }

    public void CancelPathDrag()
    {
        if (_dragSession is null || !_dragSession.IsActive)
        {
            return;
        }

        // The document never changed during the drag, so rebuilding from it puts rows back in
        // document order with the origin row selected.
        var origin = _dragSession.OriginIndex;
        _dragSession.Cancel();
        _dragSession = null;
        OnPropertyChanged(nameof(IsDraggingEntry));
        RebuildEntries(origin);
        RaiseDirtyAndCommands();
    }

    public void ApplyExternalReload()
    {
        // Unsaved edits stay; their save is checked against the live PATH and offers a reload on a conflict.
        if (IsDirty)
        {
            return;
        }

        ClearSessionHistory();
        ReloadFromSource(preserveSelection: false);
    }

    private void ApplyWorkingMove(int fromZeroBased, int toZeroBased, bool recordHistory)
    {
        if (!CanMutateActivePath() || IsDraggingEntry)
        {
            return;
        }

        // Example: with 4 folders, moving 3 to 4 or 2 to 2 is ignored, while moving 3 to 2 goes
        // ahead.
        if (fromZeroBased < 0 || fromZeroBased >= _document.Folders.Count ||
            toZeroBased < 0 || toZeroBased >= _document.Folders.Count ||
            fromZeroBased == toZeroBased)
        {
            return;
        }

        var before = _document.WorkingRaw;
        _document.Move(fromZeroBased, toZeroBased);
        if (recordHistory)
        {
            // Before and after raw text are captured so the move can be undone within the session.
            SessionHistory.Push(PathSessionEdit.Capture(before, _document.WorkingRaw));
        }

        // The moved folder stays selected at its new position.
        RebuildEntries(toZeroBased);
        RaiseDirtyAndCommands();
    }

    private void ApplySessionRaw(string raw)
    {
        if (!CanMutateActivePath() || IsDraggingEntry)
        {
            return;
        }

        // Keeps the selected position, clamped to the new folder count: row 5 with 3 folders left
        // gives min(4, 2) = 2, the last row; with none left the index is -1 and the empty list
        // selects nothing.
        var index = SelectedEntry is null ? -1 : SelectedEntry.Index - 1;
        _document.SetRaw(raw ?? string.Empty);
        var selectIndex = index < 0 ? -1 : Math.Min(index, _document.Folders.Count - 1);
        RebuildEntries(selectIndex);
        // Collapses any multi-selection to the row now selected, since the rows were rebuilt from
        // different text.
        ResyncSelectedEntriesAfterRebuild();
        RaiseDirtyAndCommands();
    }

    private void ClearSessionHistory()
    {
        SessionHistory.Clear();
    }

    private void RefreshDisplayIndices()
    {
        // Renumbers rows 1-based after Entries.Move without rebuilding from the document.
        for (var i = 0; i < Entries.Count; i++)
        {
            Entries[i].SetDisplayIndex(i + 1);
        }
    }

    private void TryChangeScope(VariableScope next)
    {
        // Choosing the scope already shown does nothing.
        if (next == _activeScope)
        {
            return;
        }

        if (IsDirty && !_interaction.ConfirmDiscardUnsaved())
        {
            // Declining keeps the scope; re-raising ActiveScopeIndex lets a bound selector show
            // the old scope again.
            OnPropertyChanged(nameof(ActiveScopeIndex));
            return;
        }

        if (IsDirty)
        {
            _document.Discard();
        }

        ClearSessionHistory();
        _activeScope = next;
        OnPropertyChanged(nameof(ActiveScope));
        OnPropertyChanged(nameof(IsUserPath));
        OnPropertyChanged(nameof(IsSystemPath));
        OnPropertyChanged(nameof(ScopeHelpText));
        OnPropertyChanged(nameof(ActiveScopeIndex));
        OnPropertyChanged(nameof(UnavailableReason));
        OnPropertyChanged(nameof(IsRawTextReadOnly));
        OnPropertyChanged(nameof(IsFolderTextReadOnly));
        // The new document comes from the new scope; selection isn't kept because positions
        // belonged to the old scope's list.
        ReloadFromSource(preserveSelection: false);
        RaiseMutationCommands();
    }

    private void ReloadFromSource(bool preserveSelection)
    {
        // The selected position is kept only on request; -1 later resolves to the first row.
        var selectedIndex = preserveSelection && SelectedEntry is not null ? SelectedEntry.Index - 1 : -1;
        var snapshot = _source.GetPath(ActiveScope);
        _document = new PathWorkingDocument(snapshot);

        RebuildEntries(selectedIndex);
        RaiseDirtyAndCommands();
        OnPropertyChanged(nameof(RawText));
        OnPropertyChanged(nameof(IsRawTextReadOnly));
        OnPropertyChanged(nameof(IsFolderTextReadOnly));
    }

    private void RebuildEntries(int selectIndex)
    {
        // Rows come from a snapshot of the working document for the active scope, which supplies
        // each row's entry data.
        var folders = _document.ToSnapshot(ActiveScope).Entries;
        // Existing row objects are updated in place; only surplus rows are removed from the end
        // and missing ones appended. Example: 5 rows and 3 folders remove rows 5 and 4, then
        // update rows 1 to 3.
        while (Entries.Count > folders.Count)
        {
            Entries.RemoveAt(Entries.Count - 1);
        }

        for (var i = 0; i < folders.Count; i++)
        {
            if (i < Entries.Count)
            {
                Entries[i].Apply(folders[i]);
            }
            else
            {
                Entries.Add(new PathEntryRowViewModel(folders[i]));
            }
        }

        // A negative or out-of-range index falls back to the first row, or null when the list is
        // empty.
        var target = selectIndex >= 0 && selectIndex < Entries.Count
            ? Entries[selectIndex]
            : Entries.FirstOrDefault();
        // The setter runs only for a different row, so folder text and notifications aren't
        // re-raised for the same selection.
        if (!ReferenceEquals(SelectedEntry, target))
        {
            SelectedEntry = target;
        }

        OnPropertyChanged(nameof(RawText));
        OnPropertyChanged(nameof(HasDuplicates));
        OnPropertyChanged(nameof(DuplicateWarning));
        OnPropertyChanged(nameof(HasEntries));
        OnPropertyChanged(nameof(EmptyStateText));
    }

    /// <summary>
    /// System scope is gated by its own capability, separate from User.
    /// </summary>
    private bool CanMutateActivePath() => IsUserPath
        ? Capabilities.CanMutatePath
        : Capabilities.CanMutateSystemPath;

    private bool CanMutateOutsideDrag() => CanMutateActivePath() && !IsDraggingEntry;

    private bool CanSave() => CanMutateOutsideDrag() && IsDirty;

    /// <summary>
    /// Index is 1-based, so row 1 can't move up and the last row, where Index equals Count, can't
    /// move down.
    /// </summary>
    private bool CanMoveUp() => CanMutateOutsideDrag() && SelectedEntry is not null && SelectedEntry.Index > 1;

    private bool CanMoveDown() => CanMutateOutsideDrag() && SelectedEntry is not null && SelectedEntry.Index < Entries.Count;

    private bool CanRemove() => CanMutateOutsideDrag() && SelectedEntries.Count > 0;

    private void AddFolder()
    {
        ClearSessionHistory();
        // Appends an empty folder and selects it for typing; history is cleared because adds are
        // not recorded.
        _document.AddFolder(string.Empty);
        RebuildEntries(_document.Folders.Count - 1);
        RaiseDirtyAndCommands();
    }

    private void BrowseForSelectedOrAdd()
    {
        var current = SelectedEntry?.Folder;
        // The picker starts at the selected folder; a cancelled pick or a null result changes
        // nothing.
        if (!_folderBrowser.TryPickFolder(current, out var selected) || selected is null)
        {
            return;
        }

        ClearSessionHistory();
        // Without a selection the picked folder is appended; otherwise it replaces the selected
        // row's folder.
        if (SelectedEntry is null)
        {
            _document.AddFolder(selected);
            RebuildEntries(_document.Folders.Count - 1);
        }
        else
        {
            var index = SelectedEntry.Index - 1;
            _document.SetFolder(index, selected);
            RebuildEntries(index);
        }

        RaiseDirtyAndCommands();
    }

    private void MoveUp()
    {
        if (SelectedEntry is null)
        {
            return;
        }

        // Converts the 1-based Index to a document index and targets the index above it.
        var index = SelectedEntry.Index - 1;
        ApplyWorkingMove(index, index - 1, recordHistory: true);
    }

    private void MoveDown()
    {
        if (SelectedEntry is null)
        {
            return;
        }

        var index = SelectedEntry.Index - 1;
        ApplyWorkingMove(index, index + 1, recordHistory: true);
    }

    private void RemoveSelected()
    {
        // Checked again because TryHandleDeleteKey calls this without the command's predicate.
        if (!CanRemove())
        {
            return;
        }

        // Row indices become zero-based and duplicates are dropped before removal.
        var indices = SelectedEntries
            .Select(entry => entry.Index - 1)
            .Where(index => index >= 0)
            .Distinct()
            .ToList();
        if (indices.Count == 0)
        {
            return;
        }

        ClearSessionHistory();
        var first = indices.Min();
        _document.RemoveAtMany(indices);
        // Selects the row now sitting where the first removed one was, clamped to the end.
        // Example: removing indices 1 and 3 from 4 folders leaves 2, so min(1, 1) = 1 is selected.
        var next = Math.Min(first, _document.Folders.Count - 1);
        RebuildEntries(next);
        ResyncSelectedEntriesAfterRebuild();
        RaiseDirtyAndCommands();
    }

    private void ResyncSelectedEntriesAfterRebuild()
    {
        _selectedEntries = SelectedEntry is null ? Array.Empty<PathEntryRowViewModel>() : new[] { SelectedEntry };
        OnPropertyChanged(nameof(SelectedEntries));
    }

    private void DiscardChanges()
    {
        ClearSessionHistory();
        _document.Discard();
        // Restores the baseline and keeps the selected position if it still exists, else the first
        // row.
        RebuildEntries(SelectedEntry is null ? -1 : SelectedEntry.Index - 1);
        RaiseDirtyAndCommands();
        _reportStatus("Discarded unsaved PATH changes.");
    }

    private void SavePath()
    {
        // Checked again for direct calls: only a dirty, mutable scope outside a drag is saved.
        if (!CanSave())
        {
            return;
        }

        // The wait cursor is disposed when the block exits, including the early return after a
        // failure.
        using (_interaction.BeginWaitCursor())
        {
            // The baseline text is taken before the save so the undo entry can return to it.
            var beforeRaw = _document.BaselineRaw;
            var draft = _document.WorkingRaw;
            var baseline = PathMutationBaseline.FromWorkingDocument(_document, ActiveScope);
            var result = _pathMutator.Set(baseline, draft);
            if (!result.PersistenceSucceeded)
            {
                _reportStatus(result.Message);
                // Only a conflict or missing target offers a reload, and only if the user accepts;
                // otherwise the draft stays unsaved.
                if (result.Failure is MutationFailureKind.Conflict or MutationFailureKind.TargetMissing &&
                    _interaction.ConfirmReloadOnConflict(result.Message))
                {
                    _source.Refresh();
                    ClearSessionHistory();
                    ReloadFromSource(preserveSelection: false);
                }

                return;
            }

            // Missing read-back data falls back to ExpandString and the draft text before the
            // document takes it as saved.
            var readBackKind = result.ReadBackKind ?? EnvironmentValueKind.ExpandString;
            var readBackValue = result.ReadBackValue ?? draft;
            _document.AcceptSaved(readBackValue, exists: true, readBackKind);
            ClearSessionHistory();
            RebuildEntries(SelectedEntry is null ? -1 : SelectedEntry.Index - 1);
            RaiseDirtyAndCommands();
            // Undo and redo go back to the PATH that was saved, whichever scope is shown then.
            var scope = ActiveScope;
            // The entry carries the pre-save raw text and the read-back text; the callback
            // switches to the saved scope, which may prompt to discard, and applies the text only
            // if the switch happened.
            _undo.Push(new PathChangedAction(
                raw =>
                {
                    ActiveScope = scope;
                    if (ActiveScope == scope) { ApplySessionRaw(raw); }
                },
                beforeRaw,
                readBackValue));
            // The source is refreshed after saving so later reloads read the stored value; the
            // callback and status follow.
            _source.Refresh();
            _onMutated?.Invoke();
            _reportStatus(result.Message);
        }
    }

    private void RaiseDirtyAndCommands()
    {
        // RawText is re-raised too, since each caller has just changed or reloaded the document.
        OnPropertyChanged(nameof(IsDirty));
        OnPropertyChanged(nameof(ShowUnsavedCue));
        OnPropertyChanged(nameof(RawText));
        RaiseMutationCommands();
    }

    /// <summary>
    /// Only commands with predicates are re-queried; the scope, mode and refresh commands are built
    /// without one.
    /// </summary>
    private void RaiseMutationCommands()
    {
        AddFolderCommand.RaiseCanExecuteChanged();
        BrowseCommand.RaiseCanExecuteChanged();
        MoveUpCommand.RaiseCanExecuteChanged();
        MoveDownCommand.RaiseCanExecuteChanged();
        RemoveEntryCommand.RaiseCanExecuteChanged();
        SavePathCommand.RaiseCanExecuteChanged();
        DiscardChangesCommand.RaiseCanExecuteChanged();
    }
}
