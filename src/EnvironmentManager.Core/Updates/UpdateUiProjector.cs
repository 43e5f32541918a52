using System;

namespace EnvironmentManager.Core.Updates;

/// <summary>Maps <see cref="IUpdateService"/> read-side properties to <see cref="UpdateUiState"/>.
/// Use on the UI thread with a stable <paramref name="currentVersion"/> from the shell.</summary>
public static class UpdateUiProjector
{
    /// <summary>Downloading is checked first — service may leave <see cref="IUpdateService.IsUpdateAvailable"/>
    /// set while a fetch is in flight.</summary>
    public static UpdateUiState FromService(IUpdateService service, string currentVersion)
    {
        ArgumentNullException.ThrowIfNull(service);
        ArgumentException.ThrowIfNullOrWhiteSpace(currentVersion);

        if (service.IsDownloading)
        {
            // A missing version is empty here, but "?" in the Available state below.
            string available = service.AvailableVersion ?? string.Empty;
            return new UpdateUiState.Downloading(currentVersion, available);
        }

        if (service.IsUpdateAvailable)
        {
            string version = service.AvailableVersion ?? "?";
            return new UpdateUiState.Available(
                currentVersion,
                version,
                service.ReleaseNotesUrl);
        }

        // Every other case lands here, including a service that has never checked.
        return new UpdateUiState.UpToDate(currentVersion);
    }
}
