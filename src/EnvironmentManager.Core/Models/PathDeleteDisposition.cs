namespace EnvironmentManager.Core.Models;

/// <summary>What Delete should do in the PATH editor before showing the entry/value confirmation dialog.</summary>
public enum PathDeleteDisposition
{
    /// <summary>
    /// This is the zero value, so an unset disposition means Delete is not handled.
    /// </summary>
    Ignore,

    EditText,

    RemoveEntries,

    RemoveFolderEditorSelectionThenEdit,
}
