/*
 * Manages a pending-update folder under the given app data root. StageVerifiedDownload moves a
 * downloaded executable into PendingUpdate and writes its version, manifest bytes and signature
 * text beside it, and the Has and TryRead methods later report and load what was staged. All paths
 * are fixed at construction and nothing is cached, so each query reads the file system at call
 * time. ClearPending removes the whole folder.
 */
using System.IO;

namespace EnvironmentManager.Updates;

public sealed class PendingUpdateStore
{
    public const string StagedManifestFileName = "staged-manifest.json";
    public const string StagedSignatureFileName = "staged-manifest.json.sig";

    public PendingUpdateStore(string appDataRoot)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(appDataRoot);
        PendingDirectory = Path.Combine(appDataRoot, "PendingUpdate");
        PendingExecutablePath = Path.Combine(PendingDirectory, "EnvironmentManager.exe");
        StagedVersionPath = Path.Combine(PendingDirectory, "staged-version.txt");
        StagedManifestPath = Path.Combine(PendingDirectory, StagedManifestFileName);
        StagedSignaturePath = Path.Combine(PendingDirectory, StagedSignatureFileName);
    }

    public string PendingDirectory { get; }
    public string PendingExecutablePath { get; }
    public string StagedVersionPath { get; }
    public string StagedManifestPath { get; }
    public string StagedSignaturePath { get; }

    /// <summary>
    /// Only the executable is checked; the version, manifest and signature files may be missing.
    /// </summary>
    public bool HasPendingUpdate() => File.Exists(PendingExecutablePath);

    /// <summary>
    /// True only when the executable, manifest and signature files all exist. Their contents are
    /// not read or checked here.
    /// </summary>
    public bool HasTrustedPendingUpdate()
        => HasPendingUpdate()
            && File.Exists(StagedManifestPath)
            && File.Exists(StagedSignaturePath);

    public bool TryReadStagedVersion(out string version)
    {
        version = string.Empty;
        if (!File.Exists(StagedVersionPath))
        {
            return false;
        }

        // The text is trimmed on read, so a trailing newline in the file is ignored. A file
        // holding only whitespace yields false with an empty version.
        version = File.ReadAllText(StagedVersionPath).Trim();
        return !string.IsNullOrWhiteSpace(version);
    }

    public bool TryReadStagedTrustArtifacts(out byte[] manifestBytes, out string signatureEnvelopeJson)
    {
        manifestBytes = Array.Empty<byte>();
        signatureEnvelopeJson = string.Empty;
        if (!File.Exists(StagedManifestPath) || !File.Exists(StagedSignaturePath))
        {
            return false;
        }

        manifestBytes = File.ReadAllBytes(StagedManifestPath);
        signatureEnvelopeJson = File.ReadAllText(StagedSignaturePath);
        // Both out values keep what was read even when this returns false, for example when the
        // manifest file has zero bytes.
        return manifestBytes.Length > 0 && !string.IsNullOrWhiteSpace(signatureEnvelopeJson);
    }

    public void ClearPending()
    {
        if (Directory.Exists(PendingDirectory))
        {
            // The recursive delete also removes any .tmp file left over from staging.
            Directory.Delete(PendingDirectory, recursive: true);
        }
    }

    public void StageVerifiedDownload(
        string verifiedDownloadPath,
        string version,
        ReadOnlySpan<byte> manifestBytes,
        string signatureEnvelopeJson)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(verifiedDownloadPath);
        ArgumentException.ThrowIfNullOrWhiteSpace(version);
        ArgumentException.ThrowIfNullOrWhiteSpace(signatureEnvelopeJson);
        if (manifestBytes.IsEmpty)
        {
            throw new ArgumentException("Manifest bytes are required.", nameof(manifestBytes));
        }
        if (!File.Exists(verifiedDownloadPath))
        {
            throw new FileNotFoundException("Verified download was not found.", verifiedDownloadPath);
        }

        Directory.CreateDirectory(PendingDirectory);

        var tempPath = PendingExecutablePath + ".tmp";
        if (File.Exists(tempPath))
        {
            File.Delete(tempPath);
        }

        // The download is moved rather than copied, so nothing remains at verifiedDownloadPath
        // afterwards.
        File.Move(verifiedDownloadPath, tempPath, overwrite: true);
        if (File.Exists(PendingExecutablePath))
        {
            File.Delete(PendingExecutablePath);
        }

        // Move without overwrite throws if the target already exists, which is why the old
        // executable is deleted just before this call.
        File.Move(tempPath, PendingExecutablePath);
        // The side files are written only after the executable is in place, and each replaces any
        // earlier content. The version is written exactly as given, without trimming.
        File.WriteAllText(StagedVersionPath, version);
        File.WriteAllBytes(StagedManifestPath, manifestBytes.ToArray());
        File.WriteAllText(StagedSignaturePath, signatureEnvelopeJson);
    }
}
