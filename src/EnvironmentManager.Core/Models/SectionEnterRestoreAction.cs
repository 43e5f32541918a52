namespace EnvironmentManager.Core.Models;

/// <summary>Enter-to-edit restore classification.</summary>
public enum SectionEnterRestoreAction
{
    /// <summary>No action.</summary>
    None,

    /// <summary>Reopen the edit panel only when the selected row resolves to a valid match; clear visible selection otherwise.</summary>
    ReopenFromSelectedRow,
}
