namespace EnvironmentManager.Core.Updates;

/// <summary>Stable/Dev update capability for the in-place native channel executable.
/// Real clients and test seams implement the same status surface so the window and Help menu stay presentation-only.</summary>
public interface IUpdateService
{
    /// <summary>Starts the asynchronous remote version check and, if newer, the renamed executable download.
    /// Failures are captured in status and never propagate to application startup.</summary>
    Task CheckForUpdateAsync();

    /// <summary>True after a newer published semantic version is confirmed; false for up-to-date, offline, timeout, or check failure.</summary>
    bool IsUpdateAvailable { get; }

    /// <summary>True while the renamed download is in progress; partial downloads are deleted on error.</summary>
    bool IsDownloading { get; }

    /// <summary>Discovered published version for display and restart coordination only.</summary>
    string? AvailableVersion { get; }

    /// <summary>Upstream release notes URL from the update record, or <see langword="null"/> until a newer release is found.</summary>
    string? ReleaseNotesUrl { get; }

    /// <summary>Absolute path of the renamed download waiting for restart, or <see langword="null"/> before success.</summary>
    string? PendingUpdatePath { get; }

    /// <summary>Copies the pending executable over the current process image.
    /// When <paramref name="restartAfterUpdate"/> is false, replaces the image without starting a new instance.</summary>
    void ApplyUpdate(bool restartAfterUpdate = true);

    /// <summary>True after the in-place copy succeeds for the current process lifetime.</summary>
    bool IsUpdateApplied { get; }

    /// <summary>Raised when status fields that the window observes have changed.</summary>
    event Action? StatusChanged;
}
