/*
 * Holds the state of an inline add/edit panel for one environment variable or API token and
 * persists its draft through an injected mutator. The Open methods first close any current panel,
 * which may require a discard confirmation, then reset the fields and load the draft. They set
 * Kind, and then capture the loaded values as the clean snapshot. Save, Delete and DeleteMany call
 * the mutator, push an undo action for each success, and refresh the source. Every other computed
 * property depends on Kind, Scope and the draft fields, so their setters raise change
 * notifications for those dependents and re-query the affected commands.
 */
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
/// Inline editor panel for adding and editing variables and API tokens.
/// The panel validates and saves its own draft directly.
/// </summary>
public sealed class EntryPanelViewModel : ObservableObject
{
    /// <summary>
    /// Queried for the current variables, both to check names on create and to reload a record
    /// after an edit; Refresh is called after each successful mutation.
    /// </summary>
    private readonly IEnvironmentVariableSource _source;
    /// <summary>
    /// Performs the actual create, update and delete; the same instance is handed to each undo
    /// action so undo can reverse the change.
    /// </summary>
    private readonly IEnvironmentVariableMutator _mutator;
    private readonly IClipboardService _clipboard;
    private readonly IUserInteraction _interaction;
    private readonly IUiMetadataStore _metadata;
    private readonly IUndoService _undo;
    /// <summary>
    /// Callback invoked after a persisted change and a source refresh, so the owner can react to
    /// the new data.
    /// </summary>
    private readonly Action _onMutated;
    /// <summary>
    /// Receives the mutation or clipboard message after each attempt, whether it succeeded or
    /// failed.
    /// </summary>
    private readonly Action<string> _reportStatus;

    private EntryPanelKind _kind;
    private string _name = string.Empty;
    private string _value = string.Empty;
    private bool _isTokenRevealed;
    private VariableScope _scope;
    private bool _addToMyVariables = true;
    /// <summary>
    /// Name, scope and expected value of the existing variable the panel was opened on; null while
    /// adding or closed.
    /// </summary>
    private VariableMutationBaseline? _baseline;
    private string? _validationMessage;
    private string? _warningMessage;
    /// <summary>
    /// Backing field for NameReadOnly; the Name setter also checks it, so a loaded name cannot be
    /// overwritten.
    /// </summary>
    private bool _nameReadOnly;

    // Snapshot of the last saved/loaded values for dirty tracking.
    private string _originalName = string.Empty;
    private string _originalValue = string.Empty;
    /// <summary>
    /// Favourite state at the last capture; SaveUpdate and Delete use it as the favourite value to
    /// restore on undo.
    /// </summary>
    private bool _originalFavourite = true;


    /// <summary>
    /// Every dependency is required, and a null argument throws ArgumentNullException before any
    /// command is built.
    /// </summary>
    public EntryPanelViewModel(
        StageCapabilities capabilities,
        IEnvironmentVariableSource source,
        IEnvironmentVariableMutator mutator,
        IClipboardService clipboard,
        IUserInteraction interaction,
        IUiMetadataStore metadata,
        IUndoService undo,
        Action onMutated,
        Action<string> reportStatus)
    {
        Capabilities = capabilities ?? throw new ArgumentNullException(nameof(capabilities));
        _source = source ?? throw new ArgumentNullException(nameof(source));
        _mutator = mutator ?? throw new ArgumentNullException(nameof(mutator));
        _clipboard = clipboard ?? throw new ArgumentNullException(nameof(clipboard));
        _interaction = interaction ?? throw new ArgumentNullException(nameof(interaction));
        _metadata = metadata ?? throw new ArgumentNullException(nameof(metadata));
        _undo = undo ?? throw new ArgumentNullException(nameof(undo));
        _onMutated = onMutated ?? throw new ArgumentNullException(nameof(onMutated));
        _reportStatus = reportStatus ?? throw new ArgumentNullException(nameof(reportStatus));

        // Close and Cancel both go through TryClose, so either one can be refused by the discard
        // confirmation; the bool result is dropped.
        CloseCommand = new RelayCommand(() => { TryClose(); });
        CancelCommand = new RelayCommand(() => { TryClose(); });
        SaveCommand = new RelayCommand(Save, CanExecuteSave);
        // The can-execute lambdas read Chrome and Kind, so the Kind setter must re-raise
        // CanExecuteChanged on these commands.
        DeleteCommand = new RelayCommand(Delete, () => Chrome.ShowDelete);
        EditPathCommand = new RelayCommand(EditPath, () => Chrome.ShowEditPath);
        ToggleTokenRevealCommand = new RelayCommand(ToggleTokenReveal, () => IsApiToken);
        PasteCommand = new RelayCommand(Paste, () => IsApiToken && CanPersistActiveScope);
    }

    /// <summary>Raised when the user asks to move to the full PATH editor.</summary>
    public event Action<VariableScope>? RequestNavigateToPathEditor;

    /// <summary>Startup capability flags shared by all overlay panels.</summary>
    public StageCapabilities Capabilities { get; }

    // Panel state --

    public EntryPanelKind Kind
    {
        get => _kind;
        // Private so that only the Open methods, ResetFields and Close change the panel kind.
        private set
        {
            // Each listed property is computed from Kind, so bindings see stale values unless they
            // are notified here when the kind changes.
            if (SetProperty(ref _kind, value, nameof(Kind)))
            {
                OnPropertyChanged(nameof(Chrome));
                OnPropertyChanged(nameof(IsOpen));
                OnPropertyChanged(nameof(IsApiToken));
                OnPropertyChanged(nameof(IsEditing));
                OnPropertyChanged(nameof(IsViewPath));
                OnPropertyChanged(nameof(ShowValueEditor));
                OnPropertyChanged(nameof(ShowSave));
                OnPropertyChanged(nameof(ShowDelete));
                OnPropertyChanged(nameof(ShowEditPath));
                OnPropertyChanged(nameof(ShowFavouriteToggle));
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(Subtitle));
                OnPropertyChanged(nameof(SaveLabel));
                OnPropertyChanged(nameof(ShowUnavailableReason));
                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(CanPaste));
                OnPropertyChanged(nameof(OpenTargetKey));
                OnPropertyChanged(nameof(IsDirty));
                ToggleTokenRevealCommand.RaiseCanExecuteChanged();
                PasteCommand.RaiseCanExecuteChanged();
                SaveCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
                EditPathCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Recomputed from Kind on every read rather than cached, so it cannot drift from the current
    /// kind.
    /// </summary>
    public EntryPanelChrome Chrome => EntryPanelChrome.For(Kind);

    public bool IsOpen => Kind != EntryPanelKind.Closed;

    public bool IsApiToken => Kind is EntryPanelKind.AddApiToken or EntryPanelKind.EditApiToken;

    public bool IsEditing => Kind is EntryPanelKind.EditVariable or EntryPanelKind.EditApiToken;

    public bool IsViewPath => Kind == EntryPanelKind.ViewPath;

    public bool ShowValueEditor => Chrome.ShowValueEditor;

    public bool ShowSave => Chrome.ShowSave;

    public bool ShowDelete => Chrome.ShowDelete;

    public bool ShowEditPath => Chrome.ShowEditPath;

    public bool ShowFavouriteToggle => Chrome.ShowFavouriteToggle;

    /// <summary>Key of the existing variable the panel is showing, if any.</summary>
    public VariableKey? OpenTargetKey =>
        (IsEditing || IsViewPath) && _baseline is not null
            ? new VariableKey(_baseline.Scope, _baseline.Name)
            : null;

    /// <summary>
    /// True only while editing or viewing an existing variable whose scope and name equal the given
    /// key; always false while adding or closed.
    /// </summary>
    public bool Targets(VariableKey key) =>
        OpenTargetKey is { } target && target.Equals(key);

    /// <summary>
    /// Any other kind, in practice Closed, yields an empty title.
    /// </summary>
    public string Title => Kind switch
    {
        EntryPanelKind.AddApiToken => "Add API token",
        EntryPanelKind.EditApiToken => "Edit API token",
        EntryPanelKind.AddVariable => "Add variable",
        EntryPanelKind.EditVariable => "Edit variable",
        EntryPanelKind.ViewPath => "PATH",
        _ => string.Empty,
    };

    public string Subtitle => Kind switch
    {
        EntryPanelKind.AddApiToken => "Paste a token and choose its variable name.",
        EntryPanelKind.EditApiToken => "Update the token value. Name and scope stay fixed.",
        EntryPanelKind.AddVariable => Scope == VariableScope.System
            ? "Create a system environment variable."
            : "Create a user environment variable.",
        EntryPanelKind.EditVariable => "Update the value. Name and scope stay fixed.",
        EntryPanelKind.ViewPath => "PATH is edited in the dedicated PATH editor.",
        _ => string.Empty,
    };

    public string SaveLabel => IsApiToken ? "Save token" : "Save";

    public string Name
    {
        get => _name;
        set
        {
            // Writes are dropped silently while editing or read-only, so a binding cannot rename a
            // loaded variable; the open methods write _name directly instead.
            if (IsEditing || _nameReadOnly)
            {
                return;
            }

            // Editing the name clears earlier validation and warning text, because those messages
            // no longer describe the draft.
            if (SetProperty(ref _name, value, nameof(Name)))
            {
                ClearMessages();
                SaveCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(IsDirty));
            }
        }
    }

    public bool NameReadOnly
    {
        get => _nameReadOnly;
        private set => SetProperty(ref _nameReadOnly, value, nameof(NameReadOnly));
    }

    public string Value
    {
        get => _value;
        set
        {
            // A write is refused only when the panel is open and has no value editor. While Kind
            // is Closed every write passes, and OpenEdit depends on this to load the value before
            // it sets the kind.
            if (!Chrome.ShowValueEditor && Kind != EntryPanelKind.Closed)
            {
                return;
            }

            // A null value is stored as an empty string, so Value, DisplayValue and the dirty
            // comparison never see null.
            if (SetProperty(ref _value, value ?? string.Empty, nameof(Value)))
            {
                ClearMessages();
                OnPropertyChanged(nameof(DisplayValue));
                OnPropertyChanged(nameof(IsDirty));
                // Must run after ClearMessages, otherwise the whitespace warning computed for the
                // new value would be wiped straight away.
                RefreshWhitespaceWarning();
                SaveCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool IsTokenRevealed
    {
        get => _isTokenRevealed;
        private set
        {
            if (SetProperty(ref _isTokenRevealed, value, nameof(IsTokenRevealed)))
            {
                OnPropertyChanged(nameof(DisplayValue));
            }
        }
    }

    /// <summary>Token values are masked until revealed.</summary>
    public string DisplayValue =>
        !IsApiToken || IsTokenRevealed || Value.Length <= 0
            ? Value
            : new string('•', Math.Min(Value.Length, 12));

    public VariableScope Scope
    {
        get => _scope;
        private set
        {
            // Scope decides whether saving and pasting are allowed, so the affected properties and
            // commands are refreshed whenever it changes.
            if (SetProperty(ref _scope, value, nameof(Scope)))
            {
                OnPropertyChanged(nameof(ScopeLabel));
                OnPropertyChanged(nameof(ScopeHelp));
                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(ShowUnavailableReason));
                OnPropertyChanged(nameof(CanPaste));
                SaveCommand.RaiseCanExecuteChanged();
                PasteCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Any scope other than User is labelled as System.
    /// </summary>
    public string ScopeLabel => Scope == VariableScope.User ? "Just me (User)" : "This PC (System)";

    public string ScopeHelp
    {
        get
        {
            if (Scope == VariableScope.User)
            {
                return "No administrator permission needed.";
            }

            // Only the System branch depends on capabilities; User scope always shows the
            // no-permission text.
            return Capabilities.CanPersistSystemVariables
                ? "Writes to this PC (system) environment. Requires this elevated window."
                : "System scope requires the administrator editor.";
        }
    }

    public bool AddToMyVariables
    {
        get => _addToMyVariables;
        set
        {
            if (SetProperty(ref _addToMyVariables, value, nameof(AddToMyVariables)))
            {
                OnPropertyChanged(nameof(IsDirty));
            }
        }
    }

    public string UnavailableReason => Capabilities.UnavailableReason;

    /// <summary>
    /// Shown only on panels that have a save button but where the current scope cannot be written,
    /// e.g. System scope in a session without system persistence.
    /// </summary>
    public bool ShowUnavailableReason => Chrome.ShowSave && !CanPersistActiveScope;

    public bool CanSave => Chrome.ShowSave && CanPersistActiveScope;

    public bool CanPaste => IsApiToken && CanPersistActiveScope && IsOpen;

    /// <summary>
    /// For example, User scope in a session where CanPersistVariables is false gives false even if
    /// system writes are allowed, because each scope checks only its own flag.
    /// </summary>
    private bool CanPersistActiveScope =>
        (Scope == VariableScope.User && Capabilities.CanPersistVariables)
        || (Scope == VariableScope.System && Capabilities.CanPersistSystemVariables);

    public string? ValidationMessage
    {
        get => _validationMessage;
        private set
        {
            if (SetProperty(ref _validationMessage, value, nameof(ValidationMessage)))
            {
                OnPropertyChanged(nameof(HasValidationMessage));
            }
        }
    }

    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    public string? WarningMessage
    {
        get => _warningMessage;
        private set
        {
            if (SetProperty(ref _warningMessage, value, nameof(WarningMessage)))
            {
                OnPropertyChanged(nameof(HasWarningMessage));
            }
        }
    }

    public bool HasWarningMessage => !string.IsNullOrWhiteSpace(WarningMessage);

    /// <summary>
    /// Scope is not part of the comparison. A draft counts as dirty when its name, its value or its
    /// favourite flag differs from the snapshot taken by CaptureOriginals.
    /// </summary>
    public bool IsDirty =>
        Chrome.AllowDirtyTracking
        && IsOpen
        && (Name != _originalName || Value != _originalValue || AddToMyVariables != _originalFavourite);

    public RelayCommand CloseCommand { get; }

    public RelayCommand CancelCommand { get; }

    public RelayCommand SaveCommand { get; }

    public RelayCommand DeleteCommand { get; }

    public RelayCommand EditPathCommand { get; }

    public RelayCommand ToggleTokenRevealCommand { get; }

    public RelayCommand PasteCommand { get; }

    // Add/Edit wiring --

    /// <summary>
    /// Opens an empty panel to create a new variable.
    /// Does nothing when an unsaved panel blocked the open.
    /// </summary>
    public void OpenAddVariable(VariableScope? preferredScope = null)
    {
        // A refused discard leaves the current panel and its draft untouched.
        if (!TryClose())
        {
            return; // Keep the existing panel; caller may retry after resolving.
        }

        // ResetFields also sets Kind to Closed, so setting the new kind afterwards raises every
        // dependent notification.
        ResetFields(preferredScope);
        Kind = EntryPanelKind.AddVariable;
        NameReadOnly = false;
        // Runs last so the empty draft is the clean snapshot; typing anything afterwards makes the
        // panel dirty.
        CaptureOriginals();
    }

    /// <summary>Opens an empty panel to create a new API token.</summary>
    public void OpenAddApiToken(VariableScope? preferredScope = null)
    {
        if (!TryClose())
        {
            return;
        }

        ResetFields(preferredScope);
        Kind = EntryPanelKind.AddApiToken;
        NameReadOnly = false;
        CaptureOriginals();
    }

    /// <summary>
    /// Opens the panel for a selected row. Routing:
    /// PATH → view-only path panel; API token → token editor; else → edit panel when persistable.
    /// </summary>
    public void OpenFromSelection(EnvironmentVariableRecord record)
    {
        // Throws before the current panel is touched, so a null record never discards a draft.
        ArgumentNullException.ThrowIfNull(record);

        // Once this succeeds the panel is already closed, so the Ignore case leaves it closed.
        if (!TryClose())
        {
            return;
        }

        // Which panel opens, if any, is decided by the policy from the record and the session
        // capabilities, not here.
        var action = EntryPanelSelectionPolicy.Classify(record, Capabilities);

        switch (action)
        {
            case EntryPanelSelectionAction.Ignore:
                return;
            case EntryPanelSelectionAction.Close:
                Close();
                return;
            case EntryPanelSelectionAction.OpenViewPath:
                OpenViewPath(record);
                return;
            case EntryPanelSelectionAction.OpenEditVariable:
                OpenEdit(record, EntryPanelKind.EditVariable);
                return;
            case EntryPanelSelectionAction.OpenEditApiToken:
                OpenEdit(record, EntryPanelKind.EditApiToken);
                return;
        }
    }

    private void OpenViewPath(EnvironmentVariableRecord record)
    {
        ResetFields();
        // Written directly to bypass the Name setter's guards; the notification is raised by hand
        // to keep bindings in sync.
        _name = record.Name;
        OnPropertyChanged(nameof(Name));
        Scope = record.Scope;
        AddToMyVariables = record.IsFavourite;
        // The baseline is set before Kind so the OpenTargetKey notification raised by the Kind
        // setter already sees the target key.
        _baseline = VariableMutationBaseline.ForExisting(record);
        NameReadOnly = true;
        Kind = EntryPanelKind.ViewPath;
        CaptureOriginals();
    }

    private void OpenEdit(EnvironmentVariableRecord record, EntryPanelKind kind)
    {
        ResetFields();
        _name = record.Name;
        OnPropertyChanged(nameof(Name));
        // Assigned while Kind is still Closed, so the Value setter's value-editor guard lets the
        // loaded value through.
        Value = record.Value;
        Scope = record.Scope;
        AddToMyVariables = record.IsFavourite;
        _baseline = VariableMutationBaseline.ForExisting(record);
        NameReadOnly = true;
        Kind = kind;
        // The loaded name, value and favourite become the clean snapshot, so an unchanged edit
        // panel is not dirty.
        CaptureOriginals();
    }

    /// <summary>
    /// Attempts to close the panel. Returns <c>false</c> when the user declined
    /// to discard unsaved changes, <c>true</c> when closed or already closed.
    /// </summary>
    public bool TryClose()
    {
        if (!IsOpen)
        {
            return true;
        }

        // A clean panel closes without prompting; the user is asked only when the draft differs
        // from the snapshot.
        if (IsDirty && !_interaction.ConfirmDiscardUnsaved())
        {
            return false;
        }

        Close();
        return true;
    }

    /// <summary>
    /// Unconditional close with no confirmation. Name and Value stay in their fields until the next
    /// ResetFields.
    /// </summary>
    public void Close()
    {
        Kind = EntryPanelKind.Closed;
        ResetReveal();
        ClearMessages();
        // The baseline is cleared after Kind changed, so OpenTargetKey must be announced again to
        // report null.
        _baseline = null;
        NameReadOnly = false;
        OnPropertyChanged(nameof(OpenTargetKey));
    }

    public void ResetReveal() => IsTokenRevealed = false;

    /// <summary>
    /// Also requires an open panel; while closed, Chrome.ShowSave alone would not be enough to
    /// block saving.
    /// </summary>
    private bool CanExecuteSave() => CanSave && IsOpen;


    private void Save()
    {
        // Guards direct calls as well as the command's can-execute check.
        if (!Chrome.ShowSave)
        {
            return;
        }

        ClearMessages();

        // Editing kinds update the baseline variable; the add kinds create a new one.
        if (IsEditing)
        {
            SaveUpdate();
        }
        else
        {
            SaveCreate();
        }
    }

    private void SaveUpdate()
    {
        // Reached only when an edit panel has no baseline; the draft stays open with a message.
        if (_baseline is null)
        {
            ValidationMessage = "Nothing to save.";
            return;
        }

        // Validates against the baseline name rather than Name, because the name cannot change
        // during an edit.
        var validation = VariableValidation.ValidateUpdate(_baseline.Name, Value);
        if (!validation.CanProceed)
        {
            ValidationMessage = validation.ErrorMessage;
            return;
        }

        WarningMessage = validation.WarningMessage;

        // Captured before the mutation so that undo restores the value, kind and favourite state
        // from before this save.
        var previousValue = _baseline.ExpectedValue ?? string.Empty;
        var previousKind = _baseline.ExpectedKind.GetValueOrDefault();
        var previousFavourite = _originalFavourite;
        var newFavourite = AddToMyVariables;

        // The using block disposes the wait cursor even if the mutator throws.
        using (_interaction.BeginWaitCursor())
        {
            var result = _mutator.Update(_baseline, Value);
            if (result.PersistenceSucceeded)
            {
                // The favourite flag is written only after persistence succeeds, so a failed
                // update leaves the metadata untouched.
                _metadata.SetFavourite(new VariableKey(_baseline.Scope, _baseline.Name), newFavourite);
                _undo.Push(new VariableUpdatedAction(
                    _mutator,
                    _baseline.Name,
                    previousValue,
                    previousKind,
                    result.ReadBackValue ?? Value,
                    result.ReadBackKind ?? previousKind,
                    _baseline.Scope,
                    _metadata,
                    previousFavourite,
                    newFavourite));
            }

            FinishSave(result);
        }
    }

    private void SaveCreate()
    {
        // Only names in the target scope are collected, so validation compares the draft against
        // existing variables of that same scope.
        var existing = _source.GetVariables()
            .Where(v => v.Scope == Scope)
            .Select(v => v.Name);

        var validation = VariableValidation.ValidateCreate(Name, Value, existing);
        if (!validation.CanProceed)
        {
            ValidationMessage = validation.ErrorMessage;
            return;
        }

        WarningMessage = validation.WarningMessage;

        // The trimmed name is used for the create call, the masking key and the undo action, so
        // they all agree on one key.
        var trimmedName = Name.Trim();
        var addToMine = AddToMyVariables;

        using (_interaction.BeginWaitCursor())
        {
            var result = _mutator.Create(Scope, trimmedName, Value, addToMine);
            if (result.PersistenceSucceeded)
            {
                // New API tokens are marked for masking in the metadata store, keyed by the
                // trimmed name and scope.
                if (IsApiToken)
                {
                    _metadata.SetMaskingOverride(new VariableKey(Scope, trimmedName), true);
                }

                _undo.Push(new VariableCreatedAction(
                    _mutator,
                    trimmedName,
                    result.ReadBackValue ?? Value,
                    result.ReadBackKind.GetValueOrDefault(),
                    addToMine,
                    Scope));
            }

            FinishSave(result);
        }
    }

    private void FinishSave(MutationResult result)
    {
        if (!result.PersistenceSucceeded)
        {
            // The draft stays open with the failure text unless the user accepts a reload below.
            ValidationMessage = result.Message;

            // External conflict: offer reload and retain the draft.
            var conflict = result.Failure is
                MutationFailureKind.Conflict or MutationFailureKind.TargetMissing;

            if (conflict && _interaction.ConfirmReloadOnConflict(result.Message))
            {
                // When the reload is accepted the source is refreshed and the panel closed, so the
                // draft is discarded.
                _source.Refresh();
                _onMutated();
                Close();
            }

            _reportStatus(result.Message);
            return;
        }

        _reportStatus(result.Message);
        // The snapshot is taken before the refresh so the saved draft already counts as clean if
        // the panel is closed below.
        CaptureOriginals();
        _source.Refresh();
        _onMutated();

        if (IsEditing)
        {
            // Expose the read-back value as the new baseline for further edits.
            var key = new VariableKey(Scope, Name);
            // Looks the record up again after the refresh by scope and name so the panel shows
            // what was actually stored.
            var refreshed = _source.GetVariables().FirstOrDefault(v => v.Key.Equals(key));
            if (refreshed is not null)
            {
                // Assigning Value and AddToMyVariables may mark the panel dirty, so
                // CaptureOriginals runs again after the baseline is replaced.
                Value = refreshed.Value;
                AddToMyVariables = refreshed.IsFavourite;
                _baseline = VariableMutationBaseline.ForExisting(refreshed);
                CaptureOriginals();
                return;
            }
        }

        // Reached after a create, or after an edit whose record was not found in the refreshed
        // source.
        Close();
    }



    // Delete --

    /// <summary>Deletes every writable row in the batch.</summary>
    public void DeleteMany(IReadOnlyList<EnvironmentVariableRecord> records)
    {
        ArgumentNullException.ThrowIfNull(records);

        // Keeps only records the delete policy treats as writable, then drops duplicate keys so
        // each variable is deleted once. For example, three records in which two share a key give
        // two deletions.
        var deletable = records
            .Where(record => ListDeleteGesturePolicy.Decide(record, Capabilities) == ListDeleteDisposition.EnsureEditThenConfirmDelete)
            .GroupBy(record => record.Key)
            .Select(group => group.First())
            .ToList();

        // With nothing deletable the user is never asked and nothing changes.
        if (deletable.Count == 0)
        {
            return;
        }

        if (!_interaction.ConfirmDeleteMany(deletable.Select(record => (record.Name, record.Scope)).ToList()))
        {
            return;
        }

        using (_interaction.BeginWaitCursor())
        {
            string? lastMessage = null;
            var anySucceeded = false;

            // Each deletion is attempted on its own; a failure is recorded and the loop moves on
            // to the remaining records.
            foreach (var record in deletable)
            {
                var baseline = VariableMutationBaseline.ForExisting(record);
                var result = _mutator.Delete(baseline);
                lastMessage = result.Message;

                if (!result.PersistenceSucceeded)
                {
                    // With several failures, only the last failure message remains visible.
                    ValidationMessage = result.Message;
                    continue;
                }

                // One undo action is pushed per successful deletion, using the record's own value,
                // kind and favourite state.
                _undo.Push(new VariableDeletedAction(
                    _mutator,
                    record.Name,
                    record.Value,
                    record.ValueKind,
                    record.Scope,
                    record.IsFavourite));
                anySucceeded = true;
            }

            // The status shows only the last record's message, whether that deletion succeeded or
            // failed.
            if (lastMessage is not null)
            {
                _reportStatus(lastMessage);
            }

            // The source is refreshed and the panel closed only when at least one deletion
            // persisted.
            if (!anySucceeded)
            {
                return;
            }

            _source.Refresh();
            _onMutated();
            Close();
        }
    }


    private void Delete()
    {
        // Requires a loaded baseline; an add panel has nothing to delete.
        if (!Chrome.ShowDelete || _baseline is null)
        {
            return;
        }

        if (!_interaction.ConfirmDelete(_baseline.Name, _baseline.Scope))
        {
            return;
        }

        using (_interaction.BeginWaitCursor())
        {
            var result = _mutator.Delete(_baseline);
            // The status is reported before the success check, so it appears whether or not the
            // deletion persisted.
            _reportStatus(result.Message);

            if (!result.PersistenceSucceeded)
            {
                ValidationMessage = result.Message;
                return;
            }

            // The undo action restores the baseline's expected value and kind, with the favourite
            // state from the last snapshot.
            _undo.Push(new VariableDeletedAction(
                _mutator,
                _baseline.Name,
                _baseline.ExpectedValue ?? string.Empty,
                _baseline.ExpectedKind.GetValueOrDefault(),
                _baseline.Scope,
                _originalFavourite));

            _source.Refresh();
            _onMutated();
            // The panel is closed after the refresh, clearing the baseline of the variable that
            // was just deleted.
            Close();
        }
    }


    // Path navigation & clipboard --

    private void EditPath()
    {
        // Guards direct calls in the same way as the command's can-execute check.
        if (!Chrome.ShowEditPath)
        {
            return;
        }

        // Passes the current scope; if nothing is subscribed to the event, nothing happens.
        RequestNavigateToPathEditor?.Invoke(Scope);
    }


    private void Paste()
    {
        // On a failed read the error is reported and Value is left unchanged.
        var read = _clipboard.TryReadText();
        if (!read.Succeeded)
        {
            _reportStatus(read.ErrorMessage);
            return;
        }

        // Goes through the Value setter, so messages are cleared, the whitespace check runs and
        // dirty state is updated.
        Value = read.Text;
        if (IsApiToken)
        {
            // A pasted token is masked again even if it was revealed before the paste.
            ResetReveal();
        }
    }

    private void ToggleTokenReveal()
    {
        IsTokenRevealed = !IsTokenRevealed;
    }

    private void ResetFields(VariableScope? preferredScope = null)
    {
        // Setting Closed first means the Value setter's guard accepts writes until the caller sets
        // the new kind.
        Kind = EntryPanelKind.Closed;
        _name = string.Empty;
        OnPropertyChanged(nameof(Name));
        _value = string.Empty;
        OnPropertyChanged(nameof(Value));
        OnPropertyChanged(nameof(DisplayValue));

        // Default scope: system when remembered and this session can manage system
        // variables; otherwise user session.
        Scope = ResolveDefaultScope(preferredScope);
        // Written to the backing field so no dirty notification fires; the favourite defaults on
        // for User scope and off for System scope.
        _addToMyVariables = Scope == VariableScope.User;
        OnPropertyChanged(nameof(AddToMyVariables));

        _baseline = null;
        ResetReveal();
        ClearMessages();
    }

    /// <summary>
    /// An explicit preference is honoured only when that scope can be persisted. Otherwise the
    /// capabilities decide, e.g. preferring System without system rights falls through to the last
    /// rule.
    /// </summary>
    private VariableScope ResolveDefaultScope(VariableScope? preferredScope)
    {
        if (preferredScope == VariableScope.System && Capabilities.CanPersistSystemVariables)
        {
            return VariableScope.System;
        }

        if (preferredScope == VariableScope.User && Capabilities.CanPersistVariables)
        {
            return VariableScope.User;
        }

        // System is chosen only when the session lands on system scope and can write system
        // variables; every other case gives User.
        return Capabilities.LandsOnSystemScope && Capabilities.CanPersistSystemVariables
            ? VariableScope.System
            : VariableScope.User;
    }

    private void CaptureOriginals()
    {
        // Scope is not captured, because IsDirty does not compare it.
        _originalName = Name;
        _originalValue = Value;
        _originalFavourite = AddToMyVariables;
        OnPropertyChanged(nameof(IsDirty));
    }

    private void ClearMessages()
    {
        ValidationMessage = null;
        WarningMessage = null;
    }

    private void RefreshWhitespaceWarning()
    {
        // The warning is recomputed from the current value and replaces any earlier warning.
        WarningMessage = VariableValidation.WhitespaceWarning(Value);
    }
}
