namespace EnvironmentManager.Core.Models;

/// <summary>What Delete should do in the PATH editor before showing the entry/value confirmation dialog (DevelopmentPlan.md Stage 4 gates 008 and 009; Stage 10 focus routing).</summary>
public enum PathDeleteDisposition
{
    Ignore,

    EditText,

    RemoveEntries,

    RemoveFolderEditorSelectionThenEdit,
}
