/*
 * Drives the Settings page: theme choice, update checking and applying, and the Start Menu
 * shortcut. All update status lives in one UpdateUiState value. Transition is its only writer and
 * re-announces every property derived from it. Update-service events and the continuations after
 * awaiting the service are marshalled back through PostToUi to the SynchronizationContext captured
 * in the constructor. Shortcut state is tracked separately in ShortcutPresence and refreshed from
 * each shortcut service result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EnvironmentManager.Core.Appearance;
using EnvironmentManager.Core.Infrastructure;
using EnvironmentManager.Core.Interaction;
using EnvironmentManager.Core.Updates;

namespace EnvironmentManager.Core.ViewModels;

/// <summary>View-model for the Settings section. Forwards theme choices to
/// <see cref="AppearanceSession"/> so the actual palette flip is owned by the UI layer.
/// Update UX goes through <see cref="UpdateUiState"/> so the view never invents
/// client-facing status wording or mixes indeterminate and determinate bar semantics.
/// Service events are applied on the captured UI thread.</summary>
public sealed class SettingsViewModel : ObservableObject
{
    private readonly AppearanceSession _appearance;
    private readonly IUpdateService? _updateService;
    private readonly IStartMenuShortcutService? _startMenuShortcut;
    private readonly Action<string?>? _setShellStatus;
    /// <summary>
    /// This is captured at construction, so the view-model must be built on the UI thread. If no
    /// context is current, PostToUi runs actions inline on whatever thread calls it.
    /// </summary>
    private readonly SynchronizationContext? _uiContext;
    private readonly Func<string> _getInstalledVersion;
    private UpdateUiState _updateUi;
    private ShortcutPresence _shortcutPresence;
    private string _startMenuShortcutStatusText = string.Empty;

    public SettingsViewModel(
        AppearanceSession appearance,
        IUpdateService? updateService = null,
        Action<string?>? setShellStatus = null,
        IStartMenuShortcutService? startMenuShortcut = null,
        Func<string>? getInstalledVersion = null)
    {
        _appearance = appearance ?? throw new ArgumentNullException(nameof(appearance));
        _updateService = updateService;
        _startMenuShortcut = startMenuShortcut;
        _setShellStatus = setShellStatus;
        _uiContext = SynchronizationContext.Current;
        _getInstalledVersion = getInstalledVersion ?? InstalledVersionReader.GetDefault;
        // The version getter runs only here. Every later state is built from
        // _updateUi.CurrentVersion, so the version carries forward unchanged.
        _updateUi = new UpdateUiState.Idle(_getInstalledVersion());

        // The task is discarded. A failing service check is caught inside and becomes CheckFailed
        // rather than an unobserved fault.
        CheckForUpdatesCommand = new RelayCommand(
            () => _ = CheckForUpdatesAsync(),
            () => _updateService is not null && _updateUi.CanCheck);
        // IsUpdateApplied is not part of the state, so this condition is re-queried only when
        // Transition raises CanExecuteChanged.
        ApplyUpdateCommand = new RelayCommand(
            ApplyUpdate,
            () => _updateService is not null && _updateUi.CanApply && !_updateService.IsUpdateApplied);
        CreateStartMenuShortcutCommand = new RelayCommand(
            EnsureStartMenuShortcutPresent,
            () => _startMenuShortcut is not null && _shortcutPresence == ShortcutPresence.Absent);
        RemoveStartMenuShortcutCommand = new RelayCommand(
            EnsureStartMenuShortcutAbsent,
            () => _startMenuShortcut is not null && _shortcutPresence == ShortcutPresence.Present);

        // The initial sync replaces Idle with the service's current projection. A service that
        // already holds an available or downloading update shows it immediately; otherwise the
        // state becomes UpToDate.
        if (_updateService is not null)
        {
            _updateService.StatusChanged += OnUpdateStatusChanged;
            SyncFromService();
        }

        if (_startMenuShortcut is not null)
            RefreshShortcutPresence();
    }

    /// <summary>The currently selected theme. Setting it together with <see cref="IsLight"/>
    /// / <see cref="IsDark"/> keeps the radio buttons in sync.</summary>
    public ThemeKind Theme
    {
        get => _appearance.Theme;
        set
        {
            // The early return stops a radio-button binding that echoes the current value from
            // re-choosing the theme and re-raising notifications.
            if (_appearance.Theme == value) return;
            _appearance.Choose(value);
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsLight));
            OnPropertyChanged(nameof(IsDark));
        }
    }

    public bool IsLight
    {
        get => Theme == ThemeKind.Light;
        // A false value is ignored. Unchecking one radio button is a side effect of checking the
        // other, which arrives as true on the other property.
        set { if (value) Theme = ThemeKind.Light; }
    }

    public bool IsDark
    {
        get => Theme == ThemeKind.Dark;
        set { if (value) Theme = ThemeKind.Dark; }
    }

    public bool SupportsUpdates => _updateService is not null;

    public bool SupportsStartMenuShortcut => _startMenuShortcut is not null;

    /// <summary>
    /// These read-only properties all derive from _updateUi and are announced only by Transition.
    /// </summary>
    public string AppVersion => _updateUi.CurrentVersion;

    public string UpdateStatusText => _updateUi.StatusLine;

    public bool IsCheckingForUpdate => _updateUi.IsBusy;

    public bool IsUpdateAvailable => _updateUi.CanApply;

    public bool HasReleaseNotes => !string.IsNullOrWhiteSpace(_updateUi.ReleaseNotesUrlOrNull);

    public string? ReleaseNotesUrl => _updateUi.ReleaseNotesUrlOrNull;

    public ShortcutPresence ShortcutPresence
    {
        get => _shortcutPresence;
        private set
        {
            // Status text and both shortcut commands refresh only when the presence actually
            // changes.
            if (SetProperty(ref _shortcutPresence, value))
            {
                StartMenuShortcutStatusText = value switch
                {
                    ShortcutPresence.Present => "Start Menu shortcut is installed.",
                    ShortcutPresence.Absent => "Start Menu shortcut is not installed.",
                    _ => string.Empty,
                };
                CreateStartMenuShortcutCommand.RaiseCanExecuteChanged();
                RemoveStartMenuShortcutCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public string StartMenuShortcutStatusText
    {
        get => _startMenuShortcutStatusText;
        private set => SetProperty(ref _startMenuShortcutStatusText, value);
    }

    public RelayCommand CheckForUpdatesCommand { get; }

    public RelayCommand ApplyUpdateCommand { get; }

    public RelayCommand CreateStartMenuShortcutCommand { get; }

    public RelayCommand RemoveStartMenuShortcutCommand { get; }

    /// <summary>Starts the settings-open update probe (non-manual timing). Caller decides fire-and-forget.</summary>
    public Task BeginUpdateCheckAsync() => CheckForUpdatesAsync(isManual: false);

    /// <summary>
    /// This parameterless overload is what the check command runs, so a user-triggered check counts
    /// as manual.
    /// </summary>
    private async Task CheckForUpdatesAsync() => await CheckForUpdatesAsync(isManual: true).ConfigureAwait(false);

    private async Task CheckForUpdatesAsync(bool isManual)
    {
        if (_updateService is null) return;

        // The version is captured before the await so that every state built afterwards carries
        // the same version.
        string current = _updateUi.CurrentVersion;
        // This runs synchronously on the caller's thread before the first await, so the view sees
        // Checking before the service call begins.
        Transition(new UpdateUiState.Checking(current));
        _setShellStatus?.Invoke("Checking for update…");

        try
        {
            // ConfigureAwait(false) lets the continuation resume off the UI thread, which is why
            // both outcomes below go through PostToUi.
            await _updateService.CheckForUpdateAsync().ConfigureAwait(false);
        }
        catch
        {
            PostToUi(() =>
            {
                Transition(new UpdateUiState.CheckFailed(current, "Could not check for updates. Try again later."));
                _setShellStatus?.Invoke(null);
            });
            return;
        }

        PostToUi(() =>
        {
            var next = UpdateUiProjector.FromService(_updateService, current);
            // An automatic probe that finds nothing falls back to Idle instead of UpToDate.
            // Opening settings with no update leaves Idle with no shell status, while the same
            // result from the check command shows UpToDate.
            if (!isManual && next is UpdateUiState.UpToDate)
            {
                Transition(new UpdateUiState.Idle(current));
                _setShellStatus?.Invoke(null);
                return;
            }

            Transition(next);
            // Only Available and Downloading leave a shell status. UpToDate and other states clear
            // it by passing null.
            _setShellStatus?.Invoke(next switch
            {
                UpdateUiState.Available => "Update available",
                UpdateUiState.Downloading => "Downloading update…",
                _ => null,
            });
        });
    }

    private void ApplyUpdate()
    {
        // The service is asked to restart after applying.
        _updateService?.ApplyUpdate(restartAfterUpdate: true);
    }

    private void EnsureStartMenuShortcutPresent()
    {
        if (_startMenuShortcut is null) return;
        var result = _startMenuShortcut.EnsurePresent();
        // Presence is applied from the result even when the call fails, so the create and remove
        // commands match what the service reports.
        ShortcutPresence = result.Presence;
        if (result.Status == ShortcutOpStatus.Failed)
        {
            _setShellStatus?.Invoke(result.Message);
            // On failure, the service message replaces the status text. A null message keeps the
            // presence-derived text set just above.
            StartMenuShortcutStatusText = result.Message ?? StartMenuShortcutStatusText;
            return;
        }
        _setShellStatus?.Invoke("Start Menu shortcut created.");
    }

    private void EnsureStartMenuShortcutAbsent()
    {
        if (_startMenuShortcut is null) return;
        var result = _startMenuShortcut.EnsureAbsent();
        // This mirrors the create path: presence first, then either the failure message or a
        // success status.
        ShortcutPresence = result.Presence;
        if (result.Status == ShortcutOpStatus.Failed)
        {
            _setShellStatus?.Invoke(result.Message);
            StartMenuShortcutStatusText = result.Message ?? StartMenuShortcutStatusText;
            return;
        }
        _setShellStatus?.Invoke("Start Menu shortcut removed.");
    }

    private void RefreshShortcutPresence()
    {
        if (_startMenuShortcut is null) return;
        ShortcutPresence = _startMenuShortcut.Observe().Presence;
    }

    /// <summary>
    /// The event may be raised off the UI thread, so SyncFromService is marshalled through
    /// PostToUi.
    /// </summary>
    private void OnUpdateStatusChanged()
    {
        PostToUi(SyncFromService);
    }

    private void SyncFromService()
    {
        if (_updateService is null) return;
        // The projection reuses the version held in the current state.
        Transition(UpdateUiProjector.FromService(_updateService, _updateUi.CurrentVersion));
        _setShellStatus?.Invoke(_updateUi switch
        {
            UpdateUiState.Available => "Update available",
            UpdateUiState.Downloading => "Downloading update…",
            UpdateUiState.Checking => "Checking for update…",
            _ => null,
        });
    }

    /// <summary>
    /// Every derived property is re-announced and both update commands re-query here, because each
    /// one reads from _updateUi.
    /// </summary>
    private void Transition(UpdateUiState next)
    {
        _updateUi = next;
        OnPropertyChanged(nameof(AppVersion));
        OnPropertyChanged(nameof(UpdateStatusText));
        OnPropertyChanged(nameof(IsCheckingForUpdate));
        OnPropertyChanged(nameof(IsUpdateAvailable));
        OnPropertyChanged(nameof(HasReleaseNotes));
        OnPropertyChanged(nameof(ReleaseNotesUrl));
        CheckForUpdatesCommand.RaiseCanExecuteChanged();
        ApplyUpdateCommand.RaiseCanExecuteChanged();
    }

    private void PostToUi(Action action)
    {
        // The action runs inline when no context was captured or the caller is already on it.
        // Otherwise Send blocks the caller until the action finishes on the UI thread.
        if (_uiContext is null || SynchronizationContext.Current == _uiContext)
        {
            action();
            return;
        }
        _uiContext.Send(_ => action(), null);
    }
}
