namespace EnvironmentManager.Core.Models;

/// <summary>
/// One PATH folder segment as shown in the UI. <see cref="DuplicateOfIndex" />
/// is the 1-based index of an earlier occurrence of the same folder string,
/// or <see langword="null" /> when not a duplicate.
/// </summary>
public sealed class PathFolderEntry
{
    public PathFolderEntry(int index, string folder, int? duplicateOfIndex = null)
    {
        // Index 0 or negative throws; display numbering starts at 1.
        if (index < 1) throw new ArgumentOutOfRangeException(nameof(index), "PATH entries are 1-based for display.");
        Index = index;
        // Null folder becomes empty string.
        Folder = folder ?? string.Empty;
        DuplicateOfIndex = duplicateOfIndex;
    }

    public int Index { get; }

    public string Folder { get; }

    public int? DuplicateOfIndex { get; }

    public bool IsDuplicate => DuplicateOfIndex is not null;
}

/// <summary>
/// Read-only view of the PATH variable for the Path section, including
/// missing values and duplicate folder detection.
/// </summary>
public sealed class PathSnapshot
{
    public PathSnapshot(
        VariableScope scope,
        IReadOnlyList<PathFolderEntry> entries,
        string rawText,
        bool exists = true,
        EnvironmentValueKind? kind = null)
    {
        Scope = scope;
        // Entries are required, but rawText may be null and becomes empty.
        Entries = entries ?? throw new ArgumentNullException(nameof(entries));
        RawText = rawText ?? string.Empty;
        // False means the PATH variable is missing in this scope; defaults to true.
        Exists = exists;
        Kind = kind;
    }

    public VariableScope Scope { get; }

    public IReadOnlyList<PathFolderEntry> Entries { get; }

    public string RawText { get; }

    public bool Exists { get; }

    public EnvironmentValueKind? Kind { get; }

    /// <summary>
    /// True if any entry points at an earlier occurrence.
    /// </summary>
    public bool HasDuplicates => Entries.Any(entry => entry.IsDuplicate);
}
