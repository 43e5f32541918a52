namespace EnvironmentManager.Core.Models;

/// <summary>
/// Snapshot of keyboard/focus state relevant to deciding how Delete on a
/// PATH editing surface should behave. The view fills it in from the focused
/// element and any selection it cares about; the policy is pure.
/// </summary>
public readonly record struct PathDeleteKeyContext(
    PathDeleteFocusTarget Focus,
    bool FolderTextFullySelected);

/// <summary>
/// Centralised rule for what a Delete/Del key press should do on PATH
/// folder rows, the folder editor, and the raw editor.
///
/// Removal covers folder-selection rows and <em>fully</em> selected
/// folder-editor text. Partial editor selections remain native text editing.
/// </summary>
public static class PathDeleteGesturePolicy
{
    public static PathDeleteDisposition Decide(
        PathDeleteKeyContext context,
        bool canMutatePath,
        int selectedEntryCount)
    {
        // Without permission, or with zero or negative selection, Delete does nothing whatever has
        // focus.
        if (!canMutatePath || selectedEntryCount <= 0)
            return PathDeleteDisposition.Ignore;

        return context.Focus switch
        {
            PathDeleteFocusTarget.FolderList => PathDeleteDisposition.RemoveEntries,
            PathDeleteFocusTarget.FolderEditor => context.FolderTextFullySelected
                ? PathDeleteDisposition.RemoveFolderEditorSelectionThenEdit
                : PathDeleteDisposition.EditText,
            PathDeleteFocusTarget.RawEditor => PathDeleteDisposition.EditText,
            _ => PathDeleteDisposition.Ignore
        };
    }
}
