/*
 * Handles plain major.minor.patch version strings. NormalizeInstalledVersion pushes an arbitrary
 * installed-version string toward that form, IsValid checks the form, and Compare and
 * IsStrictlyNewer order two valid strings numerically.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace EnvironmentManager.Updates;

public static partial class SemVerThreePart
{
    [GeneratedRegex("^\\d+\\.\\d+\\.\\d+$", RegexOptions.CultureInvariant)]
    private static partial Regex ThreePartPattern();

    public static string NormalizeInstalledVersion(string? rawVersion)
    {
        if (string.IsNullOrWhiteSpace(rawVersion))
        {
            // Null or blank input maps to the lowest possible version, so any valid candidate
            // compares as newer.
            return "0.0.0";
        }

        var trimmed = rawVersion.Trim();
        var match = ThreePartPattern().Match(trimmed);
        if (match.Success)
        {
            return match.Value;
        }

        // Once the exact match has failed, build metadata after '+' and then a prerelease tag
        // after '-' are cut off, so "1.2.3-beta+7" becomes "1.2.3".
        var plusIndex = trimmed.IndexOf('+', StringComparison.Ordinal);
        if (plusIndex >= 0)
        {
            trimmed = trimmed[..plusIndex];
        }

        var dashIndex = trimmed.IndexOf('-', StringComparison.Ordinal);
        if (dashIndex >= 0)
        {
            trimmed = trimmed[..dashIndex];
        }

        var parts = trimmed.Split('.', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (parts.Length >= 3
            && int.TryParse(parts[0], out var major)
            && int.TryParse(parts[1], out var minor)
            && int.TryParse(parts[2], out var patch))
        {
            return $"{major}.{minor}.{patch}";
        }

        return trimmed;
    }

    public static bool IsValid(string? value)
        => !string.IsNullOrWhiteSpace(value) && ThreePartPattern().IsMatch(value.Trim());

    public static int Compare(string left, string right)
    {
        if (!IsValid(left))
        {
            throw new ArgumentException("Left version must be three-part SemVer.", nameof(left));
        }

        if (!IsValid(right))
        {
            throw new ArgumentException("Right version must be three-part SemVer.", nameof(right));
        }

        var leftParts = left.Split('.', StringSplitOptions.None);
        var rightParts = right.Split('.', StringSplitOptions.None);
        // Parts are compared as integers, not as text, so "1.10.0" is newer than "1.9.0". A part
        // too large for int makes int.Parse throw OverflowException.
        for (var index = 0; index < 3; index++)
        {
            var leftValue = int.Parse(leftParts[index], CultureInfo.InvariantCulture);
            var rightValue = int.Parse(rightParts[index], CultureInfo.InvariantCulture);
            var componentResult = leftValue.CompareTo(rightValue);
            if (componentResult != 0)
            {
                return componentResult;
            }
        }

        return 0;
    }

    public static bool IsStrictlyNewer(string candidate, string installed)
        => Compare(candidate, installed) > 0;
}
