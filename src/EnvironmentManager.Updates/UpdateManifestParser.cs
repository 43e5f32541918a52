/*
 * Turns update-manifest JSON into an UpdateManifest only when it matches one exact shape, and
 * supplies the SHA-256 and Windows-version checks used on the result. TryParseCore runs its checks
 * in a fixed order and returns false with a null manifest at the first failure: malformed JSON, an
 * extra or missing property, a wrong product or channel, a non-https URL or a badly formed field.
 * TryParse also requires the manifest version to be strictly newer than the installed one, while
 * TryParseWithoutVersionGate skips that gate. FileName is always set to EnvironmentManager.exe
 * rather than read from the JSON.
 */
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace EnvironmentManager.Updates;

public static partial class UpdateManifestParser
{
    /// <summary>
    /// Both values are matched ordinally, so any difference in case fails.
    /// </summary>
    private const string ExpectedProductId = "environment-manager";
    private const string ExpectedChannel = "stable";

    /// <summary>
    /// The manifest must contain exactly these ten names. HasExactPropertySet checks both
    /// membership and count.
    /// </summary>
    private static readonly string[] AllowedPropertyNames =
    [
        "schemaVersion",
        "productId",
        "channel",
        "version",
        "publishedUtc",
        "downloadUrl",
        "sha256",
        "fileSizeBytes",
        "releaseNotesUrl",
        "minimumWindowsVersion",
    ];

    /// <summary>
    /// Lowercase hex only, so an uppercase digest fails both parsing and HashMatchesFile.
    /// </summary>
    [GeneratedRegex("^[0-9a-f]{64}$", RegexOptions.CultureInvariant)]
    private static partial Regex Sha256Pattern();

    /// <summary>
    /// Checks the shape only: seconds precision with a literal Z. Out-of-range month or day numbers
    /// still match.
    /// </summary>
    [GeneratedRegex("^\\d{4}-\\d{2}-\\d{2}T\\d{2}:\\d{2}:\\d{2}Z$", RegexOptions.CultureInvariant)]
    private static partial Regex UtcTimestampPattern();

    [GeneratedRegex("^\\d+\\.\\d+\\.\\d+\\.\\d+$", RegexOptions.CultureInvariant)]
    private static partial Regex WindowsVersionPattern();

    public static bool TryParse(string json, string installedVersion, out UpdateManifest? manifest)
        => TryParseCore(json, installedVersion, requireStrictlyNewerVersion: true, out manifest);

    public static bool TryParseWithoutVersionGate(string json, out UpdateManifest? manifest)
        => TryParseCore(json, installedVersion: null, requireStrictlyNewerVersion: false, out manifest);

    public static bool IsWindowsVersionCompatible(string minimumWindowsVersion)
    {
        // Input that is not four dotted numbers returns false. A part too large for int still
        // makes ParseWindowsVersion throw.
        if (!WindowsVersionPattern().IsMatch(minimumWindowsVersion))
        {
            return false;
        }

        var minimum = ParseWindowsVersion(minimumWindowsVersion);
        // Compatible when the running OS version equals or exceeds the minimum, comparing major,
        // minor, build and revision in turn.
        return CompareWindowsVersions(Environment.OSVersion.Version, minimum) >= 0;
    }

    public static string ComputeSha256Hex(string filePath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);
        using var stream = File.OpenRead(filePath);
        return ComputeSha256Hex(stream);
    }

    public static string ComputeSha256Hex(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);
        var hash = SHA256.HashData(stream);
        // Lowercased so the result matches the lowercase hex the manifest must carry, which lets
        // the Ordinal comparison work.
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    public static bool HashMatchesFile(string expectedSha256LowerHex, string filePath)
    {
        if (!Sha256Pattern().IsMatch(expectedSha256LowerHex))
        {
            return false;
        }

        var actual = ComputeSha256Hex(filePath);
        return string.Equals(actual, expectedSha256LowerHex, StringComparison.Ordinal);
    }

    private static bool TryParseCore(
        string json,
        string? installedVersion,
        bool requireStrictlyNewerVersion,
        out UpdateManifest? manifest)
    {
        manifest = null;
        if (string.IsNullOrWhiteSpace(json))
        {
            return false;
        }

        JsonDocument document;
        try
        {
            // Only JsonException becomes false. The using block below disposes the document on
            // every return path.
            document = JsonDocument.Parse(json, default(JsonDocumentOptions));
        }
        catch (JsonException)
        {
            return false;
        }

        using (document)
        {
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                return false;
            }

            // Checked before any value is read, so an unknown property fails early.
            if (!HasExactPropertySet(document.RootElement))
            {
                return false;
            }

            if (!TryReadInt(document.RootElement, "schemaVersion", out var schemaVersion) || schemaVersion != 1)
            {
                return false;
            }

            if (!TryReadString(document.RootElement, "productId", out var productId)
                || !string.Equals(productId, ExpectedProductId, StringComparison.Ordinal))
            {
                return false;
            }

            if (!TryReadString(document.RootElement, "channel", out var channel)
                || !string.Equals(channel, ExpectedChannel, StringComparison.Ordinal))
            {
                return false;
            }

            if (!TryReadString(document.RootElement, "version", out var version)
                || !SemVerThreePart.IsValid(version))
            {
                return false;
            }

            // With the gate on, a null installedVersion fails. An installedVersion that is not
            // three-part makes Compare throw ArgumentException out of TryParse, so it must already
            // be in that form.
            if (requireStrictlyNewerVersion
                && (installedVersion is null || !SemVerThreePart.IsStrictlyNewer(version, installedVersion)))
            {
                return false;
            }

            if (!TryReadString(document.RootElement, "publishedUtc", out var publishedUtc)
                || !UtcTimestampPattern().IsMatch(publishedUtc))
            {
                return false;
            }
            // Ties the download to the declared version: for version 2.4.1 the URL path must end
            // with /releases/environment-manager/2.4.1/EnvironmentManager.exe. The comparison is
            // ordinal, so case matters, and a query string lies outside AbsolutePath and plays no
            // part.
            var expectedPathSuffix = $"/releases/environment-manager/{version}/EnvironmentManager.exe";

            if (!TryReadString(document.RootElement, "downloadUrl", out var downloadUrlText)
                || !Uri.TryCreate(downloadUrlText, UriKind.Absolute, out var downloadUrl)
                || !string.Equals(downloadUrl.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)
                || !downloadUrl.AbsolutePath.EndsWith(expectedPathSuffix, StringComparison.Ordinal))
            {
                return false;
            }

            if (!TryReadString(document.RootElement, "sha256", out var sha256) || !Sha256Pattern().IsMatch(sha256))
            {
                return false;
            }

            // Must be a JSON number that fits in a long and is above zero.
            if (!TryReadInt64(document.RootElement, "fileSizeBytes", out var fileSizeBytes) || fileSizeBytes <= 0)
            {
                return false;
            }

            // Only absolute https is required here. Unlike downloadUrl, no path is checked, and
            // the original text rather than the parsed Uri is stored.
            if (!TryReadString(document.RootElement, "releaseNotesUrl", out var releaseNotesText)
                || !Uri.TryCreate(releaseNotesText, UriKind.Absolute, out var releaseNotesUri)
                || !string.Equals(releaseNotesUri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (!TryReadString(document.RootElement, "minimumWindowsVersion", out var minimumWindowsVersion)
                || !WindowsVersionPattern().IsMatch(minimumWindowsVersion))
            {
                return false;
            }

            manifest = new UpdateManifest(
                Version: version,
                FileName: "EnvironmentManager.exe",
                DownloadUrl: downloadUrl,
                Sha256: sha256,
                FileSizeBytes: fileSizeBytes,
                PublishedUtc: publishedUtc,
                ReleaseNotesUrl: releaseNotesText!,
                MinimumWindowsVersion: minimumWindowsVersion);
            return true;
        }
    }

    private static bool HasExactPropertySet(JsonElement root)
    {
        var count = 0;
        foreach (var property in root.EnumerateObject())
        {
            count++;
            if (Array.IndexOf(AllowedPropertyNames, property.Name) < 0)
            {
                return false;
            }
        }

        // Membership alone would let a subset pass, so the count must also be ten. Duplicate names
        // are not rejected here: nine distinct names plus a second "version" count ten, but the
        // missing property then fails its own read in TryParseCore.
        return count == AllowedPropertyNames.Length;
    }

    private static bool TryReadString(JsonElement root, string propertyName, out string value)
    {
        value = string.Empty;
        // Non-string kinds such as numbers or null fail, and so does an empty or whitespace
        // string.
        if (!root.TryGetProperty(propertyName, out var element) || element.ValueKind != JsonValueKind.String)
        {
            return false;
        }

        value = element.GetString() ?? string.Empty;
        return !string.IsNullOrWhiteSpace(value);
    }

    private static bool TryReadInt(JsonElement root, string propertyName, out int value)
    {
        value = 0;
        if (!root.TryGetProperty(propertyName, out var element))
        {
            return false;
        }

        // A numeric string such as "1" fails because the kind must be Number. Values outside int
        // range fail TryGetInt32.
        return element.ValueKind == JsonValueKind.Number && element.TryGetInt32(out value);
    }

    private static bool TryReadInt64(JsonElement root, string propertyName, out long value)
    {
        value = 0;
        if (!root.TryGetProperty(propertyName, out var element))
        {
            return false;
        }

        return element.ValueKind == JsonValueKind.Number && element.TryGetInt64(out value);
    }

    private static Version ParseWindowsVersion(string value)
    {
        // Relies on the input having matched WindowsVersionPattern already, so exactly four
        // numeric parts exist.
        var parts = value.Split('.', StringSplitOptions.None);
        return new Version(
            int.Parse(parts[0], CultureInfo.InvariantCulture),
            int.Parse(parts[1], CultureInfo.InvariantCulture),
            int.Parse(parts[2], CultureInfo.InvariantCulture),
            int.Parse(parts[3], CultureInfo.InvariantCulture));
    }

    private static int CompareWindowsVersions(Version left, Version right)
        => left.CompareTo(right);
}
