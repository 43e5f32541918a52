namespace EnvironmentManager.Core.Updates;

/// <summary>
/// Presentation state for the Settings → Updates card. This is the pure, testable half
/// of the update presentation: an immutable state that can also hold a check
/// <i>failure</i>; details are kept in diagnostics rather than shown as a live error
/// banner.
///
/// Truth table:
/// <list type="bullet">
///   <item><description><see cref="Idle"/> — a check hasn't run yet this session; nothing announced.</description></item>
///   <item><description><see cref="Checking"/> — an update check is in flight.</description></item>
///   <item><description><see cref="UpToDate"/> — checked; nothing newer.</description></item>
///   <item><description><see cref="Available"/> — checked; a newer build is on offer.</description></item>
///   <item><description><see cref="Downloading"/> — the download of an offered build is in flight.</description></item>
///   <item><description><see cref="CheckFailed"/> — the network probe itself failed. Kept distinct from
///   <see cref="UpToDate"/> so the card can show a calm "couldn't check" line instead of
///   falsely claiming "You're on the latest version" when reachability was never proven;
///   details remain in diagnostics.</description></item>
/// </list>
///
/// Framework-free on purpose: only <c>System.String</c>, so it's testable without a window.
/// </summary>
/// <param name="CurrentVersion">The running build's version, snapshot at construction time — the running
/// build never changes within a process, so it's read once rather than re-asked on every transition.</param>
public abstract record UpdateUiState(string CurrentVersion)
{
    /// <summary>
    /// The single-line version/result status shown in the card, without the separate "New
    /// version available" banner. <see cref="ReleaseNotesUrlOrNull"/> carries the optional
    /// notes URL.
    /// </summary>
    public string StatusLine => this switch
    {
        Idle => string.Empty,
        Checking => "Checking for update…",
        UpToDate => "You're up to date.",
        Available available => "Update available: " + available.AvailableVersion,
        Downloading downloading => string.IsNullOrWhiteSpace(downloading.AvailableVersion)
            ? "Downloading update…"
            : "Downloading update " + downloading.AvailableVersion + "…",
        CheckFailed failed => failed.CalmMessage,
        _ => string.Empty,
    };

    /// <summary>
    /// Narrower than IsBusy: this is false while Downloading, so it reflects only an in-flight
    /// check.
    /// </summary>
    public bool IsChecking => this is Checking;

    /// <summary>
    /// The two in-flight states. Idle, UpToDate, Available and CheckFailed are all at rest. A new
    /// subclass counts as not busy unless it is added here.
    /// </summary>
    public bool IsBusy => this is Checking or Downloading;

    /// <summary>
    /// Always the exact complement of IsBusy. A new check is allowed from Idle, UpToDate, Available
    /// and CheckFailed, so a failed probe can be retried at once. Keep this list in step with
    /// IsBusy when adding a state.
    /// </summary>
    public bool CanCheck => this is not (Checking or Downloading);

    /// <summary>True only while an offered build is sitting there waiting to be applied.</summary>
    public bool CanApply => this is Available;

    /// <summary>
    /// The offered build's release-notes URL, or <c>null</c> when nothing's on offer / the
    /// feed didn't publish one — never a guessed-at URL.
    /// </summary>
    public string? ReleaseNotesUrlOrNull => this is Available available ? available.ReleaseNotesUrl : null;

    /// <summary>
    /// The offered build's version string while one's available or mid-download, or
    /// <c>null</c> otherwise.
    /// </summary>
    public string? AvailableVersionOrNull => this switch
    {
        Available available => available.AvailableVersion,
        Downloading downloading => downloading.AvailableVersion,
        _ => null,
    };

    /// <summary>No check has run yet this session.</summary>
    public sealed record Idle(string CurrentVersion) : UpdateUiState(CurrentVersion);

    /// <summary>An update check is in flight.</summary>
    public sealed record Checking(string CurrentVersion) : UpdateUiState(CurrentVersion);

    /// <summary>The network probe succeeded and reported nothing newer.</summary>
    public sealed record UpToDate(string CurrentVersion) : UpdateUiState(CurrentVersion);

    /// <summary>
    /// The network probe succeeded and a newer build is on offer. <paramref name="ReleaseNotesUrl"/>
    /// is <c>null</c> when the feed didn't publish a release-notes URL for the offered
    /// build — never a guessed-at URL.
    /// </summary>
    public sealed record Available(string CurrentVersion, string AvailableVersion, string? ReleaseNotesUrl)
        : UpdateUiState(CurrentVersion);

    /// <summary>A "Download and install" click is in flight for an offered build.</summary>
    public sealed record Downloading(string CurrentVersion, string AvailableVersion) : UpdateUiState(CurrentVersion);

    /// <summary>
    /// The network probe itself failed, which also covers a failed <i>download</i> of an
    /// offered build.
    /// Distinct from <see cref="UpToDate"/> so the card
    /// can show a calm "couldn't check" line instead of falsely claiming the current
    /// version is the latest — reachability was never proven. Details remain in diagnostics.
    /// No path or raw exception data is carried — this message is the only thing the
    /// card ever shows for a failed check.
    /// </summary>
    public sealed record CheckFailed(string CurrentVersion, string CalmMessage) : UpdateUiState(CurrentVersion);
}
