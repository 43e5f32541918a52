using EnvironmentManager.Core.Mutations;

namespace EnvironmentManager.Core.Undo;

/// <summary>
/// A reversible mutation held by <see cref="IUndoService"/>.
/// </summary>
public interface IUndoableAction
{
    /// <summary>
    /// This is the text surfaced through UndoDescription and RedoDescription for the Edit menu.
    /// </summary>
    string Description { get; }

    /// <summary>Reverses the action. Re-signals <c>WM_SETTINGCHANGE</c> only on persistence success.</summary>
    MutationResult Undo();

    /// <summary>Re-applies the action after an <see cref="Undo"/>.</summary>
    MutationResult Redo();

    /// <summary>
    /// True (default) when a real source row changed and the visible table must re-read
    /// HKCU before the next mutation — variable undo/redo. False for a favourites-only
    /// action (no HKCU change): the caller skips the re-read and just records the
    /// currently known HKCU baseline (which for fav-only actions equals the
    /// last-observed source state).
    /// </summary>
    public bool RefreshSourceOnSuccess => true;
}
