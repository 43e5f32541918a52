/*
 * Top-level view model that builds the four section view models (my variables, all variables, PATH
 * editor, settings), wires their events together and owns navigation, the status line and a
 * combined undo/redo. The constructor passes each child the same source, undo service and
 * SetStatus callback, so any section can write the shared status message. Saves from an entry
 * panel go back through Source.Refresh and then reload the variable lists. Undo and redo first
 * consult the PATH editor's session history and only then the shared undo service. Static
 * factories assemble the registry-backed or sample dependencies for each capability stage.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using EnvironmentManager.Core.Appearance;
using EnvironmentManager.Core.Clipboard;
using EnvironmentManager.Core.Data;
using EnvironmentManager.Core.Infrastructure;
using EnvironmentManager.Core.Interaction;
using EnvironmentManager.Core.Metadata;
using EnvironmentManager.Core.Models;
using EnvironmentManager.Core.Mutations;
using EnvironmentManager.Core.Undo;
using EnvironmentManager.Core.Updates;


namespace EnvironmentManager.Core.ViewModels;

public sealed class MainViewModel : ObservableObject
{
    /// <summary>
    /// Starts at the enum's default value, and the setter ignores assigning the same value, so the
    /// first section never gets its enter hook from construction alone.
    /// </summary>
    private AppSection _currentSection;
    private string _statusMessage;
    private readonly IAdminEditorLauncher _adminLauncher;
    /// <summary>
    /// When supplied, this callback runs after a successful launch and replaces the background wait
    /// on the child process.
    /// </summary>
    private readonly Action _onAdminEditorLaunched;

    /// <summary>
    /// The seven required dependencies throw on null. PathMutator, Undo and FolderBrowser fall back
    /// to disabled or null-object instances, so child view models never receive null for them. The
    /// admin launcher, launch callback and update service may stay null.
    /// </summary>
    public MainViewModel(
        IEnvironmentVariableSource source,
        StageCapabilities capabilities,
        IUiMetadataStore metadata,
        IClipboardService clipboard,
        IEnvironmentVariableMutator mutator,
        IUserInteraction interaction,
        AppearanceSession appearance,
        IPathMutator pathMutator = null,
        IUndoService undo = null,
        IFolderBrowser folderBrowser = null,
        IAdminEditorLauncher adminLauncher = null,
        Action onAdminEditorLaunched = null,
        IUpdateService updateService = null,
        IStartMenuShortcutService startMenuShortcut = null)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(capabilities);
        ArgumentNullException.ThrowIfNull(metadata);
        ArgumentNullException.ThrowIfNull(clipboard);
        ArgumentNullException.ThrowIfNull(mutator);
        ArgumentNullException.ThrowIfNull(interaction);
        ArgumentNullException.ThrowIfNull(appearance);
        Source = source;
        Capabilities = capabilities;
        Metadata = metadata;
        Mutator = mutator;
        PathMutator = pathMutator ?? DisabledUserPathMutator.Instance;
        Undo = undo ?? NullUndoService.Instance;
        FolderBrowser = folderBrowser ?? NullFolderBrowser.Instance;
        _adminLauncher = adminLauncher;
        _onAdminEditorLaunched = onAdminEditorLaunched;
        UpdateService = updateService;
        // Seeds the status line from the source's own message; later messages come through
        // SetStatus.
        StatusMessage = source.StatusMessage;

        // Children receive the Undo property, which is already the null-object fallback when no
        // undo service was passed.
        MyVariables = new MyVariablesViewModel(
            source,
            capabilities,
            metadata,
            clipboard,
            mutator,
            interaction,
            Undo,
            SetStatus);
        // Only All Variables is handed the administrator launch action.
        AllVariables = new AllVariablesViewModel(
            source,
            capabilities,
            metadata,
            clipboard,
            mutator,
            interaction,
            Undo,
            SetStatus,
            LaunchAdministratorEditor);
        // An entry panel save refreshes the source before reloading, so both variable lists show
        // registry state rather than cached rows.
        MyVariables.EntryPanelMutated += RefreshAfterVariableMutation;
        AllVariables.EntryPanelMutated += RefreshAfterVariableMutation;
        // The PATH editor gets RefreshVariableScreens, which reloads the lists from the source
        // without calling Source.Refresh first.
        PathEditor = new PathEditorViewModel(
            source,
            capabilities,
            PathMutator,
            FolderBrowser,
            interaction,
            Undo,
            SetStatus,
            RefreshVariableScreens);
        // The raw updateService argument is passed here, so Settings may receive null.
        Settings = new SettingsViewModel(
            appearance,
            updateService,
            SetStatus,
            startMenuShortcut);
        MyVariables.EntryPanel.RequestNavigateToPathEditor += OpenPathEditorAtScope;
        AllVariables.EntryPanel.RequestNavigateToPathEditor += OpenPathEditorAtScope;
        // Toggling a favourite in one list reloads the other list from the source, keeping the
        // favourite markers in step without a registry refresh.
        AllVariables.FavouritesChanged += () => MyVariables.ReloadFromSource();
        MyVariables.FavouritesChanged += () => AllVariables.ReloadFromSource();
        // Undo and redo availability is recomputed when the shared undo stack changes, when the
        // PATH session history changes, or when a drag starts or ends.
        Undo.StateChanged += (_, _) => RaiseUndoCommands();
        PathEditor.SessionHistory.StateChanged += (_, _) => RaiseUndoCommands();
        PathEditor.PropertyChanged += (_, e) =>
        {
            // Dragging matters because CanCompositeUndo and CanCompositeRedo return false while an
            // entry is being dragged.
            if (e.PropertyName == nameof(PathEditorViewModel.IsDraggingEntry))
            {
                RaiseUndoCommands();
            }
        };

        NavigateMyVariablesCommand = new RelayCommand(() => CurrentSection = AppSection.MyVariables);
        NavigateAllVariablesCommand = new RelayCommand(() => CurrentSection = AppSection.AllVariables);
        NavigatePathEditorCommand = new RelayCommand(() => CurrentSection = AppSection.PathEditor);
        NavigateSettingsCommand = new RelayCommand(() => CurrentSection = AppSection.Settings);
        // Both commands span two histories: the PATH editor's unsaved session edits and the
        // persisted undo stack.
        UndoCommand = new RelayCommand(ExecuteUndo, CanCompositeUndo);
        RedoCommand = new RelayCommand(ExecuteRedo, CanCompositeRedo);

        // The administrator editor opens on All Variables → System with PATH on System.
        if (Capabilities.LandsOnSystemScope)
        {
            // Tab and scope are set before the section switch, so the enter hook for All Variables
            // already sees the System tab.
            AllVariables.ActiveTab = VariableScope.System;
            PathEditor.ActiveScope = VariableScope.System;
            CurrentSection = AppSection.AllVariables;
        }
    }

    /// <summary>
    /// Metadata lives in an EnvironmentManager folder under LocalApplicationData. Mutations are
    /// disabled, the clipboard is a null service, and confirmations are auto-answered.
    /// </summary>
    public static MainViewModel CreateReadOnly(AppearanceSession appearance)
    {
        var metadata = new JsonUiMetadataStore(System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "EnvironmentManager"));
        return new MainViewModel(
            new RegistryEnvironmentVariableSource(
                metadata,
                RegistryEnvironmentVariableSource.ReadOnlyBanner),
            StageCapabilities.ReadOnly,
            metadata,
            new NullClipboardService(),
            DisabledUserEnvironmentMutator.Instance,
            new AlwaysConfirmUserInteraction(),
            appearance);
    }

    /// <summary>
    /// Same as the other read-only factory, except the caller supplies the clipboard.
    /// </summary>
    public static MainViewModel CreateReadOnly(IClipboardService clipboard, AppearanceSession appearance)
    {
        var metadata = new JsonUiMetadataStore(System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "EnvironmentManager"));
        return new MainViewModel(
            new RegistryEnvironmentVariableSource(
                metadata,
                RegistryEnvironmentVariableSource.ReadOnlyBanner),
            StageCapabilities.ReadOnly,
            metadata,
            clipboard,
            DisabledUserEnvironmentMutator.Instance,
            new AlwaysConfirmUserInteraction(),
            appearance);
    }

    /// <summary>
    /// User variables can be saved, but no path mutator or undo service is passed, so PATH editing
    /// is disabled and undo is the null service.
    /// </summary>
    public static MainViewModel CreateUserVariables(
        IClipboardService clipboard,
        IUserInteraction interaction,
        AppearanceSession appearance)
    {
        var metadata = new JsonUiMetadataStore(System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "EnvironmentManager"));
        var source = new RegistryEnvironmentVariableSource(
            metadata,
            RegistryEnvironmentVariableSource.UserVariablesBanner);
        // One notifier is created here and handed to the mutator.
        var notifier = new Win32EnvironmentChangeNotifier();
        var mutator = new RegistryUserEnvironmentMutator(notifier, metadata);

        return new MainViewModel(
            source,
            StageCapabilities.UserVariables,
            metadata,
            clipboard,
            mutator,
            interaction,
            appearance);
    }

    /// <summary>
    /// Adds a real user PATH mutator and an undo service. The variable and PATH mutators share the
    /// same notifier.
    /// </summary>
    public static MainViewModel CreateUserVariablesAndPath(
        IClipboardService clipboard,
        IUserInteraction interaction,
        IFolderBrowser folderBrowser,
        AppearanceSession appearance)
    {
        var metadata = new JsonUiMetadataStore(System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "EnvironmentManager"));
        var source = new RegistryEnvironmentVariableSource(
            metadata,
            RegistryEnvironmentVariableSource.UserVariablesAndPathBanner);
        var notifier = new Win32EnvironmentChangeNotifier();
        var mutator = new RegistryUserEnvironmentMutator(notifier, metadata);
        var pathMutator = new RegistryUserPathMutator(notifier);
        var undo = new UndoService();

        return new MainViewModel(
            source,
            StageCapabilities.UserVariablesAndPath,
            metadata,
            clipboard,
            mutator,
            interaction,
            appearance,
            pathMutator,
            undo,
            folderBrowser);
    }

    /// <summary>
    /// Both mutators write the user scope only. This is the only factory that passes the admin
    /// launcher, the launch callback and the Start menu shortcut service.
    /// </summary>
    public static MainViewModel CreateStandard(
        IClipboardService clipboard,
        IUserInteraction interaction,
        IFolderBrowser folderBrowser,
        IAdminEditorLauncher adminLauncher,
        AppearanceSession appearance,
        Action onAdminEditorLaunched = null,
        IUpdateService updateService = null,
        IStartMenuShortcutService startMenuShortcut = null)
    {
        var metadata = new JsonUiMetadataStore(System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "EnvironmentManager"));
        var source = new RegistryEnvironmentVariableSource(
            metadata,
            "Live Windows environment (Administrator). User and System variables and PATH can be saved.");
        var notifier = new Win32EnvironmentChangeNotifier();
        var mutator = new RegistryUserEnvironmentMutator(notifier, metadata);
        var pathMutator = new RegistryUserPathMutator(notifier);
        var undo = new UndoService();

        return new MainViewModel(
            source,
            StageCapabilities.Standard,
            metadata,
            clipboard,
            mutator,
            interaction,
            appearance,
            pathMutator,
            undo,
            folderBrowser,
            adminLauncher,
            onAdminEditorLaunched,
            updateService,
            startMenuShortcut);
    }

    /// <summary>
    /// Elevated working editor.
    /// Operates on <see cref="StageCapabilities.AdminEditor"/> with scope routing.
    /// </summary>
    public static MainViewModel CreateAdminEditor(
        IClipboardService clipboard,
        IUserInteraction interaction,
        IFolderBrowser folderBrowser,
        AppearanceSession appearance,
        IUpdateService updateService = null)
    {
        // Uses an in-memory metadata store instead of the JSON store in LocalApplicationData.
        var metadata = new MemoryUiMetadataStore();
        var source = new RegistryEnvironmentVariableSource(
            metadata,
            RegistryEnvironmentVariableSource.AdminEditorBanner);

        var notifier = new Win32EnvironmentChangeNotifier();
        var userVariables = new RegistryUserEnvironmentMutator(notifier, metadata);
        var systemVariables = new RegistrySystemEnvironmentMutator(notifier, metadata);
        var variableMutator = new ScopeRoutingEnvironmentMutator(userVariables, systemVariables);

        var userPath = new RegistryUserPathMutator(notifier);
        var systemPath = new RegistrySystemPathMutator(notifier);
        var pathMutator = new ScopeRoutingPathMutator(userPath, systemPath);

        var undo = new UndoService();

        // No admin launcher is passed, so a launch request in this mode only reports that it is
        // not configured.
        return new MainViewModel(
            source,
            StageCapabilities.AdminEditor,
            metadata,
            clipboard,
            variableMutator,
            interaction,
            appearance,
            pathMutator,
            undo,
            folderBrowser,
            updateService: updateService);
    }

    /// <summary>
    /// Sample data keeps its metadata in a folder under the temp path, separate from the real
    /// LocalApplicationData store.
    /// </summary>
    public static MainViewModel CreateSampleData(AppearanceSession appearance)
    {
        return new MainViewModel(
            new SampleEnvironmentVariableSource(),
            StageCapabilities.SampleData,
            new JsonUiMetadataStore(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "EnvironmentManager-Stage1Fixture")),
            new NullClipboardService(),
            DisabledUserEnvironmentMutator.Instance,
            new AlwaysConfirmUserInteraction(),
            appearance);
    }

    public IEnvironmentVariableSource Source { get; }

    public IUpdateService UpdateService { get; }

    public StageCapabilities Capabilities { get; }

    public IUiMetadataStore Metadata { get; }

    public IEnvironmentVariableMutator Mutator { get; }

    public IPathMutator PathMutator { get; }

    public IUndoService Undo { get; }

    public IFolderBrowser FolderBrowser { get; }

    public MyVariablesViewModel MyVariables { get; }

    public AllVariablesViewModel AllVariables { get; }

    public PathEditorViewModel PathEditor { get; }

    public SettingsViewModel Settings { get; }

    /// <summary>
    /// Written only through SetStatus after construction, so HasStatusMessage is raised alongside
    /// it.
    /// </summary>
    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public bool HasStatusMessage => !string.IsNullOrWhiteSpace(StatusMessage);

    public AppSection CurrentSection
    {
        get => _currentSection;
        // Order matters: a same-value assignment does nothing, and TryLeaveCurrentSection can veto
        // the change, leaving the section as it was. Dependent flags and the title are raised only
        // after the field actually changes, and the enter hook runs last.
        set
        {
            if (value == _currentSection) return;
            if (!TryLeaveCurrentSection()) return;
            if (!SetProperty(ref _currentSection, value)) return;

            OnPropertyChanged(nameof(IsMyVariables));
            OnPropertyChanged(nameof(IsAllVariables));
            OnPropertyChanged(nameof(IsPathEditor));
            OnPropertyChanged(nameof(IsSettings));
            OnPropertyChanged(nameof(WindowTitle));
            ApplySectionEnter(value);
        }
    }

    /// <summary>
    /// Only the two variable sections have an enter hook; entering the PATH editor or Settings runs
    /// nothing extra.
    /// </summary>
    private void ApplySectionEnter(AppSection section)
    {
        switch (section)
        {
            case AppSection.MyVariables:
                MyVariables.OnSectionEntered();
                break;
            case AppSection.AllVariables:
                AllVariables.OnSectionEntered();
                break;
        }
    }

    public bool IsMyVariables => CurrentSection == AppSection.MyVariables;

    public bool IsAllVariables => CurrentSection == AppSection.AllVariables;

    public bool IsPathEditor => CurrentSection == AppSection.PathEditor;

    public bool IsSettings => CurrentSection == AppSection.Settings;

    /// <summary>
    /// The first matching check wins. Sample data is tested before any capability, and system
    /// persistence is tested before the ability to open the administrator editor.
    /// </summary>
    public string WindowTitle
    {
        get
        {
            if (Source.IsSampleData)
            {
                return "Environment Manager — sample fixture";
            }

            if (Capabilities.CanPersistSystemVariables)
            {
                return "Environment Manager — Administrator editor";
            }

            if (Capabilities.CanOpenAdministratorEditor)
            {
                return "Environment Manager";
            }

            if (Capabilities.CanMutatePath)
            {
                return "Environment Manager — Stage 4 PATH + Undo";
            }

            if (Capabilities.CanPersistVariables)
            {
                return "Environment Manager — Stage 3 user editing";
            }

            return "Environment Manager — Stage 2 read-only";
        }
    }

    public string DataModeBanner => Source.DataModeBanner;

    public RelayCommand NavigateMyVariablesCommand { get; }

    public RelayCommand NavigateAllVariablesCommand { get; }

    public RelayCommand NavigatePathEditorCommand { get; }

    public RelayCommand NavigateSettingsCommand { get; }

    public RelayCommand UndoCommand { get; }

    public RelayCommand RedoCommand { get; }

    /// <summary>
    /// Session edits are undone first, so their description takes priority over the shared stack's.
    /// </summary>
    public string UndoDescription =>
        PathEditor.SessionHistory.CanUndo ? PathEditor.SessionHistory.UndoDescription : Undo.UndoDescription;

    public string RedoDescription =>
        PathEditor.SessionHistory.CanRedo ? PathEditor.SessionHistory.RedoDescription : Undo.RedoDescription;

    /// <summary>
    /// Closing the window uses the same veto as navigation, so unsaved panels or PATH edits can
    /// block it.
    /// </summary>
    public bool ConfirmClose() => TryLeaveCurrentSection();

    /// <summary>
    /// Available when either history can undo, but never during a drag.
    /// </summary>
    private bool CanCompositeUndo() =>
        !PathEditor.IsDraggingEntry && (PathEditor.SessionHistory.CanUndo || Undo.CanUndo);

    private bool CanCompositeRedo() =>
        !PathEditor.IsDraggingEntry && (PathEditor.SessionHistory.CanRedo || Undo.CanRedo);

    /// <summary>
    /// Each section is asked in turn, and the first refusal stops the chain, so later sections are
    /// not asked. Revealed values in both lists are hidden again only after all three agree. This
    /// runs for every navigation, whichever section is current.
    /// </summary>
    private bool TryLeaveCurrentSection()
    {
        if (!MyVariables.TryCloseEntryPanel())
        {
            return false;
        }

        if (!AllVariables.TryCloseEntryPanel())
        {
            return false;
        }

        if (!PathEditor.TryDiscardOrLeave())
        {
            return false;
        }

        foreach (var row in MyVariables.VisibleRows)
        {
            row.ResetReveal();
        }

        foreach (var row in AllVariables.VisibleRows)
        {
            row.ResetReveal();
        }

        return true;
    }

    /// <summary>
    /// The scope is assigned before navigating, so it stays changed even if leaving the current
    /// section is refused.
    /// </summary>
    private void OpenPathEditorAtScope(VariableScope scope)
    {
        PathEditor.ActiveScope = scope;
        CurrentSection = AppSection.PathEditor;
    }

    private void ExecuteUndo()
    {
        // Pending PATH session edits are undone in memory first; the persisted stack is touched
        // only when the session history is empty.
        if (PathEditor.SessionHistory.CanUndo)
        {
            if (PathEditor.UndoSessionEdit())
            {
                RaiseUndoCommands();
            }

            return;
        }

        // Read before Undo() runs, so it describes the entry being undone.
        var refreshesSource = Undo.NextUndoRefreshesSource;
        var result = Undo.Undo();
        // A null result means nothing was undone, and the status is left unchanged.
        if (result is null)
        {
            return;
        }

        SetStatus(result.Message);
        // On success with a source refresh, the full reload also raises the command states. On
        // success without one, only the commands are refreshed. On failure, only the message is
        // shown.
        if (result.PersistenceSucceeded && refreshesSource)
        {
            Source.Refresh();
            RefreshAllScreens();
        }
        else if (result.PersistenceSucceeded)
        {
            RaiseUndoCommands();
        }
    }

    private void ExecuteRedo()
    {
        // Mirrors ExecuteUndo: session redo takes precedence over the persisted stack.
        if (PathEditor.SessionHistory.CanRedo)
        {
            if (PathEditor.RedoSessionEdit())
            {
                RaiseUndoCommands();
            }

            return;
        }

        // Captured before Redo() for the same reason as in ExecuteUndo.
        var refreshesSource = Undo.NextRedoRefreshesSource;
        var result = Undo.Redo();
        if (result is null)
        {
            return;
        }

        SetStatus(result.Message);
        if (result.PersistenceSucceeded && refreshesSource)
        {
            Source.Refresh();
            RefreshAllScreens();
        }
        else if (result.PersistenceSucceeded)
        {
            RaiseUndoCommands();
        }
    }

    /// <summary>
    /// Handler for entry panel saves: registry re-read, list reload, then command state refresh.
    /// </summary>
    private void RefreshAfterVariableMutation()
    {
        Source.Refresh();
        RefreshVariableScreens();
        RaiseUndoCommands();
    }

    /// <summary>
    /// Reloads from the source's current contents; callers that need fresh registry data call
    /// Source.Refresh first.
    /// </summary>
    private void RefreshVariableScreens()
    {
        MyVariables.ReloadFromSource();
        AllVariables.ReloadFromSource();
    }

    /// <summary>
    /// Also pushes the reloaded data into the PATH editor, which RefreshVariableScreens does not.
    /// </summary>
    private void RefreshAllScreens()
    {
        RefreshVariableScreens();
        PathEditor.ApplyExternalReload();
        RaiseUndoCommands();
    }

    /// <summary>
    /// Description properties are raised together with CanExecute because both depend on the same
    /// two histories.
    /// </summary>
    private void RaiseUndoCommands()
    {
        UndoCommand.RaiseCanExecuteChanged();
        RedoCommand.RaiseCanExecuteChanged();
        OnPropertyChanged(nameof(UndoDescription));
        OnPropertyChanged(nameof(RedoDescription));
    }

    /// <summary>
    /// Status always shows the launcher's message. Follow-up runs only when the launch reports
    /// Started with a process id; otherwise the method stops after the message.
    /// </summary>
    private void LaunchAdministratorEditor()
    {
        if (_adminLauncher is null)
        {
            SetStatus("Administrator editor launch is not configured.");
            return;
        }

        var result = _adminLauncher.Launch();
        SetStatus(result.Message);

        if (result.Status != AdminLaunchStatus.Started || result.ProcessId is null)
        {
            return;
        }

        if (_onAdminEditorLaunched is not null)
        {
            _onAdminEditorLaunched();
        }
        else
        {
            var pid = result.ProcessId.Value;
            // Captured on the calling thread, because inside Task.Run the thread-pool thread has
            // no context of its own.
            var sync = SynchronizationContext.Current;
            // Waits for the elevated child off the calling thread, then reloads. If a context was
            // captured, the reload is posted back to it; otherwise it runs on the worker thread.
            Task.Run(() =>
            {
                try
                {
                    // GetProcessById throws if the process is already gone, which the catch below
                    // absorbs.
                    using var child = Process.GetProcessById(pid);
                    child.WaitForExit();
                }
                catch
                {
                    // Child may already have exited; still reload to pick up any saves.
                }

                if (sync is not null)
                {
                    sync.Post(_ => OnAdminEditorExited(), null);
                }
                else
                {
                    OnAdminEditorExited();
                }
            });
        }
    }

    /// <summary>
    /// Delegates to Settings, which holds the possibly null update service.
    /// </summary>
    public Task BeginUpdateCheckAsync() => Settings.BeginUpdateCheckAsync();

    /// <summary>
    /// Re-reads the registry and refreshes every screen, including the PATH editor, to pick up
    /// saves made by the elevated child.
    /// </summary>
    private void OnAdminEditorExited()
    {
        Source.Refresh();
        RefreshAllScreens();
        SetStatus("Administrator editor closed. Reloaded variables.");
    }

    /// <summary>
    /// HasStatusMessage is computed from StatusMessage, so it is raised explicitly here.
    /// </summary>
    private void SetStatus(string message)
    {
        StatusMessage = message;
        OnPropertyChanged(nameof(HasStatusMessage));
    }
}
