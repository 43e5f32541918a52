using EnvironmentManager.Core.Models;

namespace EnvironmentManager.Core.Path;

/// <summary>
/// Pure PATH raw-text split/join preserving empty segments (double semicolons, a
/// trailing or leading semicolon, whitespace-only), with no trimming or normalization
/// so saving an unchanged PATH writes back exactly the text that was read.
/// </summary>
public static class PathRawParser
{
    public static PathSnapshot Parse(
        VariableScope scope,
        string rawText,
        bool exists = true,
        EnvironmentValueKind? kind = null)
    {
        var raw = rawText ?? string.Empty;
        var segments = SplitPreserveEmpty(raw);
        var folders = new List<PathFolderEntry>(segments.Count);

        // Ordinal keys: "C:\Bin" and "c:\bin" are different folders, and so are "C:\Bin" and
        // "C:\Bin\".
        var firstOccurrenceByKey = new Dictionary<string, int>(StringComparer.Ordinal);
        for (var i = 0; i < segments.Count; i++)
        {
            var text = segments[i];
            // Positions are one-based, and DuplicateOf points at the first occurrence. For
            // example, "a;;a;" gives 1 "a", 2 "", 3 "a" duplicate of 1, 4 "" duplicate of 2.
            var oneBased = i + 1;
            int? duplicateOf = null;
            if (firstOccurrenceByKey.TryGetValue(text, out var firstOneBased))
            {
                duplicateOf = firstOneBased;
            }
            else
            {
                firstOccurrenceByKey[text] = oneBased;
            }

            folders.Add(new PathFolderEntry(oneBased, text, duplicateOf));
        }

        return new PathSnapshot(scope, folders, raw, exists, kind);
    }

    /// <summary>
    /// Split on ';' keeping every empty segment. A null or empty string yields a zero
    /// segment list (no phantom row).
    /// </summary>
    public static IReadOnlyList<string> SplitPreserveEmpty(string? raw)
    {
        if (raw is null)
        {
            raw = string.Empty;
        }

        if (raw.Length == 0)
        {
            return Array.Empty<string>();
        }

        // "a;;b" yields ["a", "", "b"], and ";" yields two empty segments.
        return raw.Split(';', StringSplitOptions.None);
    }

    /// <summary>Inverse of <see cref="SplitPreserveEmpty"/>.</summary>
    public static string Join(IReadOnlyList<string> folders)
    {
        // A single empty segment also joins to "", which splits back to no segments.
        if (folders is null || folders.Count == 0)
        {
            return string.Empty;
        }

        return string.Join(';', folders);
    }
}
