namespace EnvironmentManager.Core.Models;

/// <summary>Coarse keyboard focus used by the PATH editor's Delete routing (IMPLEMENTATION_SPEC_NATIVE §15.4).</summary>
public enum PathDeleteFocusTarget
{
    FolderList,

    FolderEditor,

    RawEditor,

    Elsewhere,
}
