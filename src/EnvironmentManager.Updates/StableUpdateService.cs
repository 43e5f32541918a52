using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using EnvironmentManager.Core.Updates;

namespace EnvironmentManager.Updates;

/// <summary>
/// The stable channel's <see cref="IUpdateService"/>: fetches the signed manifest, verifies its signature before
/// reading it, downloads a strictly newer executable, checks its size and SHA-256, and stages it with the manifest and
/// envelope in the <see cref="PendingUpdateStore"/>. <see cref="ApplyUpdate"/> verifies the staged files again before
/// putting the executable in place. A failed check throws, so it is never mistaken for "up to date".
/// </summary>
public sealed class StableUpdateService : IUpdateService
{
    private readonly IHttpsUpdateClient _client;
    private readonly IUpdateSigningKeyRing _keyRing;
    private readonly PendingUpdateStore _store;
    private readonly string _installedVersion;
    private readonly Uri _manifestUrl;
    private readonly Uri _signatureUrl;
    private readonly string _executablePath;
    private readonly Action _closeApplication;

    public StableUpdateService(
        IHttpsUpdateClient client,
        IUpdateSigningKeyRing keyRing,
        PendingUpdateStore store,
        string installedVersion,
        Uri manifestUrl,
        Uri signatureUrl,
        string executablePath,
        Action closeApplication)
    {
        ArgumentNullException.ThrowIfNull(client);
        ArgumentNullException.ThrowIfNull(keyRing);
        ArgumentNullException.ThrowIfNull(store);
        ArgumentNullException.ThrowIfNull(manifestUrl);
        ArgumentNullException.ThrowIfNull(signatureUrl);
        ArgumentException.ThrowIfNullOrWhiteSpace(executablePath);
        ArgumentNullException.ThrowIfNull(closeApplication);
        _client = client;
        _keyRing = keyRing;
        _store = store;
        _installedVersion = SemVerThreePart.NormalizeInstalledVersion(installedVersion);
        _manifestUrl = manifestUrl;
        _signatureUrl = signatureUrl;
        _executablePath = executablePath;
        _closeApplication = closeApplication;
    }

    public bool IsUpdateAvailable { get; private set; }

    public bool IsDownloading { get; private set; }

    public string? AvailableVersion { get; private set; }

    public string? ReleaseNotesUrl { get; private set; }

    public string? PendingUpdatePath { get; private set; }

    public bool IsUpdateApplied { get; private set; }

    public event Action? StatusChanged;

    public async Task CheckForUpdateAsync()
    {
        IsUpdateAvailable = false;
        AvailableVersion = null;
        ReleaseNotesUrl = null;
        PendingUpdatePath = null;

        var manifestBytes = await _client.GetBytesAsync(
                _manifestUrl, UpdateManifestTrustConstants.MaxManifestBytes, CancellationToken.None).ConfigureAwait(false)
            ?? throw new HttpRequestException("The update manifest could not be fetched.");
        var envelope = await _client.GetStringAsync(
                _signatureUrl, UpdateManifestTrustConstants.MaxSignatureEnvelopeBytes, CancellationToken.None).ConfigureAwait(false)
            ?? throw new HttpRequestException("The update manifest signature could not be fetched.");
        var manifest = ReadTrustedManifest(manifestBytes, envelope);

        if (!SemVerThreePart.IsStrictlyNewer(manifest.Version, _installedVersion)
            || !UpdateManifestParser.IsWindowsVersionCompatible(manifest.MinimumWindowsVersion))
        {
            StatusChanged?.Invoke();
            return;
        }

        IsUpdateAvailable = true;
        AvailableVersion = manifest.Version;
        ReleaseNotesUrl = manifest.ReleaseNotesUrl;
        IsDownloading = true;
        StatusChanged?.Invoke();

        var downloadPath = _store.PendingExecutablePath + ".download";
        try
        {
            if (!await _client.TryDownloadToFileAsync(
                    manifest.DownloadUrl, downloadPath, manifest.FileSizeBytes, CancellationToken.None).ConfigureAwait(false))
            {
                throw new HttpRequestException("The update could not be downloaded in full.");
            }

            if (!UpdateManifestParser.HashMatchesFile(manifest.Sha256, downloadPath))
            {
                throw new InvalidDataException("The downloaded update does not match the manifest's SHA-256.");
            }

            _store.StageVerifiedDownload(downloadPath, manifest.Version, manifestBytes, envelope);
        }
        catch
        {
            File.Delete(downloadPath);
            IsUpdateAvailable = false;
            throw;
        }
        finally
        {
            IsDownloading = false;
        }

        PendingUpdatePath = _store.PendingExecutablePath;
        StatusChanged?.Invoke();
    }

    public void ApplyUpdate(bool restartAfterUpdate = true)
    {
        if (!_store.TryReadStagedTrustArtifacts(out var manifestBytes, out var envelope) || !_store.HasPendingUpdate())
        {
            throw new InvalidOperationException("No downloaded update is waiting.");
        }

        var manifest = ReadTrustedManifest(manifestBytes, envelope);
        if (!UpdateManifestParser.HashMatchesFile(manifest.Sha256, _store.PendingExecutablePath))
        {
            throw new InvalidDataException("The waiting update does not match its manifest's SHA-256.");
        }

        // Windows cannot overwrite a running executable, but it can rename it.
        var asidePath = _executablePath + ".old";
        File.Delete(asidePath);
        File.Move(_executablePath, asidePath);
        try
        {
            File.Move(_store.PendingExecutablePath, _executablePath);
        }
        catch
        {
            File.Move(asidePath, _executablePath);
            throw;
        }

        _store.ClearPending();
        IsUpdateApplied = true;
        IsUpdateAvailable = false;
        PendingUpdatePath = null;
        StatusChanged?.Invoke();

        if (restartAfterUpdate)
        {
            Process.Start(new ProcessStartInfo(_executablePath) { UseShellExecute = false })?.Dispose();
            _closeApplication();
        }
    }

    private UpdateManifest ReadTrustedManifest(byte[] manifestBytes, string envelope)
    {
        var failure = UpdateManifestSignatureVerifier.Verify(manifestBytes, envelope, _keyRing);
        if (failure is not null)
        {
            throw new InvalidDataException($"The update manifest is not trusted ({failure}).");
        }

        if (!UpdateManifestParser.TryParseWithoutVersionGate(Encoding.UTF8.GetString(manifestBytes), out var manifest))
        {
            throw new InvalidDataException("The update manifest could not be read.");
        }

        return manifest!;
    }
}
