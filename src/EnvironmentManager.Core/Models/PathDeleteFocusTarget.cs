namespace EnvironmentManager.Core.Models;

/// <summary>Coarse keyboard focus used by the PATH editor's Delete routing.</summary>
public enum PathDeleteFocusTarget
{
    FolderList,

    FolderEditor,

    RawEditor,

    /// <summary>
    /// Catch-all for focus outside the three PATH editor controls.
    /// </summary>
    Elsewhere,
}
