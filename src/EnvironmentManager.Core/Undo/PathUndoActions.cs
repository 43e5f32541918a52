/*
 * Swaps the editor's working PATH text between two captured strings through a callback, without
 * writing to Windows. Undo applies the earlier text and Redo applies the later text, and each
 * reports a persisted result carrying that text.
 */
using EnvironmentManager.Core.Models;
using EnvironmentManager.Core.Mutations;

namespace EnvironmentManager.Core.Undo;

/// <summary>
/// A PATH action that records and replays raw PATH text into the editor.
/// </summary>
public sealed class PathChangedAction : IUndoableAction
{
    private readonly Action<string> _applyWorkingRaw;
    private readonly string _previousRaw;
    private readonly string _newRaw;

    public PathChangedAction(Action<string> applyWorkingRaw, string previousRaw, string newRaw)
    {
        // Null texts become empty strings, so the callback is never handed null.
        _applyWorkingRaw = applyWorkingRaw ?? throw new ArgumentNullException(nameof(applyWorkingRaw));
        _previousRaw = previousRaw ?? string.Empty;
        _newRaw = newRaw ?? string.Empty;
    }

    public string Description => "Save PATH";

    // Do not refresh the editor from Windows after undo/redo.
    public bool RefreshSourceOnSuccess => false;

    public MutationResult Undo()
    {
        _applyWorkingRaw(_previousRaw);
        // The result always reports ExpandString, whatever kind the PATH was originally read with.
        return MutationResult.Persisted(
            "Restored previous PATH in editor.",
            _previousRaw,
            EnvironmentValueKind.ExpandString,
            true);
    }

    public MutationResult Redo()
    {
        _applyWorkingRaw(_newRaw);
        return MutationResult.Persisted(
            "Restored saved PATH in editor.",
            _newRaw,
            EnvironmentValueKind.ExpandString,
            true);
    }
}
