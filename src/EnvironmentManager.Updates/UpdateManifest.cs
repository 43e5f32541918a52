/*
 * Holds the fields of an update manifest once UpdateManifestParser has accepted them.
 */
namespace EnvironmentManager.Updates;

public sealed record UpdateManifest(
    string Version,
    string FileName,
    Uri DownloadUrl,
    string Sha256,
    long FileSizeBytes,
    string PublishedUtc,
    string ReleaseNotesUrl,
    string MinimumWindowsVersion);
