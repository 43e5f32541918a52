using EnvironmentManager.Core.Mutations;

namespace EnvironmentManager.Core.Undo;

/// <summary>
/// A reversible mutation (requirements doc 18, invariant #18). S4 slice 5 (M4 exit) scope:
/// <see cref="VariableCreatedAction"/> only — enough to exercise undo/redo end-to-end;
/// the remaining slice-5 mutations (path index ops, duplicate, move, promote, shorten,
/// bulk delete) land with their UI rows in the M4 shortening track. The behaviour test
/// suite is the safety contract for those (the S3c→S4 locked decision).
/// </summary>
public interface IUndoableAction
{
    string Description
    {
        get;
    }

    /// <summary>Reverses the action. Re-signals <c>WM_SETTINGCHANGE</c> only on persistence success.</summary>
    MutationResult Undo();

    /// <summary>Re-applies the action after an <see cref="Undo"/>.</summary>
    MutationResult Redo();

    /// <summary>
    /// True (default) when a real source row changed and the visible table must re-read
    /// HKCU before the next mutation — variable undo/redo. False for a favourites-only
    /// action (no HKCU change): the caller skips the re-read and just records the
    /// currently known HKCU baseline (which for fav-only actions equals the
    /// last-observed source state). See S4 slice 6's wrong-plan-B forced stop.
    /// </summary>
    public bool RefreshSourceOnSuccess => true;
}
