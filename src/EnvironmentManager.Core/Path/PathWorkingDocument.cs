using EnvironmentManager.Core.Models;

namespace EnvironmentManager.Core.Path;

/// <summary>
/// Editable PATH working copy plus captured baseline. Edits go through
/// <see cref="SetRaw"/>, <see cref="SetFolder"/>, <see cref="AddFolder"/>,
/// <see cref="RemoveAt"/>, <see cref="RemoveAtMany"/>, and <see cref="Move"/> without re-reading live state.
/// Empty segments are never collapsed or trimmed on load.
/// </summary>
public sealed class PathWorkingDocument
{
    private string _baselineRaw;
    private bool _baselineExists;
    private EnvironmentValueKind? _baselineKind;
    private string _workingRaw;
    /// <summary>
    /// _folders always mirrors _workingRaw. Every mutator either reparses the raw text or rebuilds
    /// it from the list.
    /// </summary>
    private List<string> _folders;

    public PathWorkingDocument(PathSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        _baselineRaw = snapshot.RawText;
        _baselineExists = snapshot.Exists;
        _baselineKind = snapshot.Kind;
        _workingRaw = snapshot.RawText;
        // Empty segments survive as rows, so "a;;b" loads as three folders and can be saved back
        // unchanged.
        _folders = PathRawParser.SplitPreserveEmpty(_workingRaw).ToList();
    }

    public string BaselineRaw => _baselineRaw;

    public bool BaselineExists => _baselineExists;

    public EnvironmentValueKind? BaselineKind => _baselineKind;

    public string WorkingRaw => _workingRaw;

    public IReadOnlyList<string> Folders => _folders;

    /// <summary>
    /// The comparison is ordinal, so a change only in letter case counts as dirty.
    /// </summary>
    public bool IsDirty => !string.Equals(_workingRaw, _baselineRaw, StringComparison.Ordinal);

    /// <summary>
    /// Replace baseline and working copy from a fresh PATH read, dropping any
    /// unsaved edits.
    /// </summary>
    public void ReplaceFromSnapshot(PathSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        _baselineRaw = snapshot.RawText;
        _baselineExists = snapshot.Exists;
        _baselineKind = snapshot.Kind;
        _workingRaw = snapshot.RawText;
        _folders = PathRawParser.SplitPreserveEmpty(_workingRaw).ToList();
    }

    /// <summary>
    /// Accept a save: working copy and captured baseline advance together to the
    /// text that was written.
    /// </summary>
    public void AcceptSaved(string raw, bool exists, EnvironmentValueKind kind)
    {
        // Null saved text is stored as empty, so the baseline is never null.
        _baselineRaw = raw ?? string.Empty;
        _baselineExists = exists;
        _baselineKind = kind;
        // The working copy matches the new baseline, so IsDirty is false right after a save.
        _workingRaw = _baselineRaw;
        _folders = PathRawParser.SplitPreserveEmpty(_workingRaw).ToList();
    }

    /// <summary>
    /// Discard unsaved edits by restoring the working copy to the captured baseline
    /// without re-reading live Windows state.
    /// </summary>
    public void Discard()
    {
        // Only the text is restored. Baseline existence and kind are left as they were captured.
        _workingRaw = _baselineRaw;
        _folders = PathRawParser.SplitPreserveEmpty(_workingRaw).ToList();
    }

    /// <summary>
    /// Replace the whole PATH string.
    /// </summary>
    public void SetRaw(string raw)
    {
        _workingRaw = raw ?? string.Empty;
        _folders = PathRawParser.SplitPreserveEmpty(_workingRaw).ToList();
    }

    /// <summary>Set one segment in place (rename an existing folder row).</summary>
    public void SetFolder(int zeroBasedIndex, string folder)
    {
        EnsureIndex(zeroBasedIndex);
        _folders[zeroBasedIndex] = folder ?? string.Empty;
        RebuildRawFromFolders();
    }

    /// <summary>
    /// Append a new trailing segment.
    /// </summary>
    public void AddFolder(string folder)
    {
        _folders.Add(folder ?? string.Empty);
        RebuildRawFromFolders();
    }

    /// <summary>
    /// Remove a single segment. Callers handle last-row policy (clear instead of
    /// deleting the only empty row) before calling this, so zero folders is allowed.
    /// </summary>
    public void RemoveAt(int zeroBasedIndex)
    {
        EnsureIndex(zeroBasedIndex);
        // Zero folders is allowed here; policy for the last row belongs to the caller.
        _folders.RemoveAt(zeroBasedIndex);
        RebuildRawFromFolders();
    }

    /// <summary>
    /// Remove many segments in one call. Indices are applied in descending order so
    /// earlier removals do not shift later targets.
    /// </summary>
    public void RemoveAtMany(IReadOnlyList<int> zeroBasedIndices)
    {
        ArgumentNullException.ThrowIfNull(zeroBasedIndices);
        if (zeroBasedIndices.Count == 0)
        {
            return;
        }

        // Dedupe and remove from the bottom up so indices stay valid.
        foreach (var index in zeroBasedIndices.Distinct().OrderByDescending(static i => i))
        {
            EnsureIndex(index);
            _folders.RemoveAt(index);
        }

        RebuildRawFromFolders();
    }

    /// <summary>Move one segment; <paramref name="fromIndex"/> and <paramref name="toIndex"/> are bounds-checked.</summary>
    public void Move(int fromIndex, int toIndex)
    {
        EnsureIndex(fromIndex);
        // toIndex is the final position after removal. Moving 0 to 2 in [a, b, c] gives [b, c, a],
        // so toIndex must be an existing index, never Count.
        if (toIndex < 0 || toIndex >= _folders.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(toIndex));
        }

        // Returns early without rebuilding, so the raw text stays exactly as it was.
        if (fromIndex == toIndex)
        {
            return;
        }

        var moved = _folders[fromIndex];
        _folders.RemoveAt(fromIndex);
        _folders.Insert(toIndex, moved);
        RebuildRawFromFolders();
    }

    /// <summary>
    /// The working text is paired with the baseline's existence and kind, not with anything read
    /// live.
    /// </summary>
    public PathSnapshot ToSnapshot(VariableScope scope) =>
        PathRawParser.Parse(scope, _workingRaw, _baselineExists, _baselineKind);

    private void RebuildRawFromFolders()
    {
        // Raw text is regenerated from the list, so text set through SetRaw takes the joined form
        // after the next row edit.
        _workingRaw = PathRawParser.Join(_folders);
    }

    private void EnsureIndex(int zeroBasedIndex)
    {
        if (zeroBasedIndex < 0 || zeroBasedIndex >= _folders.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(zeroBasedIndex));
        }
    }
}
