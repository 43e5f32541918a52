/*
 * Reports the running application's version as a plain MAJOR.MINOR.PATCH string. It prefers the
 * informational version attribute and falls back to the assembly version. Both pass through
 * NormalizeDisplayVersion.
 */
using System;
using System.Reflection;

namespace EnvironmentManager.Core.Updates;

public static class InstalledVersionReader
{
    /// <summary>Display / comparison version for the running shell — always <c>MAJOR.MINOR.PATCH</c> for SemVer-shaped builds.</summary>
    public static string GetDefault()
    {
        Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
        string? informational = assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        if (!string.IsNullOrWhiteSpace(informational))
            return NormalizeDisplayVersion(informational);

        Version? raw = assembly.GetName().Version;
        return NormalizeDisplayVersion(raw?.ToString() ?? "0.0.0");
    }

    /// <summary>Strips build-metadata (<c>+…</c>) and pre-release (<c>-…</c>) suffixes, keeping only the
    /// first three numeric components: <c>MAJOR.MINOR.PATCH</c>.</summary>
    public static string NormalizeDisplayVersion(string rawVersion)
    {
        if (string.IsNullOrWhiteSpace(rawVersion))
            return "0.0.0";

        string v = rawVersion.Trim();
        // The '+' suffix is cut before the '-' suffix. For example, "1.4.2-beta.1+abc" becomes
        // "1.4.2-beta.1", then "1.4.2".
        int plus = v.IndexOf('+', StringComparison.Ordinal);
        if (plus >= 0)
            v = v[..plus];
        int dash = v.IndexOf('-', StringComparison.Ordinal);
        if (dash >= 0)
            v = v[..dash];

        string[] parts = v.Split('.', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Parsing through int drops leading zeros, so "01.2.3" yields "1.2.3".
        if (parts.Length >= 3 &&
            int.TryParse(parts[0], out int major) &&
            int.TryParse(parts[1], out int minor) &&
            int.TryParse(parts[2], out int patch))
        {
            return $"{major}.{minor}.{patch}";
        }

        // With fewer than three numeric parts, the trimmed, suffix-stripped text is returned
        // unchanged, e.g. "2.1-rc" gives "2.1".
        return v;
    }
}
