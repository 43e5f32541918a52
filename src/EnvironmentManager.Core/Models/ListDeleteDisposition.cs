namespace EnvironmentManager.Core.Models;

/// <summary>What Delete should do in the record list before showing the confirmation dialog.</summary>
public enum ListDeleteDisposition
{
    /// <summary>Add, empty selection, or another no-op context — list Delete key does nothing.</summary>
    Ignore,

    /// <summary>One or more stored rows are selected and no text widget would consume Delete for editing.</summary>
    EnsureEditThenConfirmDelete,
}
