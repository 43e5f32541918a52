namespace EnvironmentManager.Core.Models;

/// <summary>Which bottom entry-area content is displayed.</summary>
public enum EntryPanelKind
{
    /// <summary>Nothing selected — My Variables shows featured instructions.</summary>
    Closed,

    /// <summary>Add mode: required Favourite checkbox and OK. No secret masking.</summary>
    AddVariable,

    /// <summary>
    /// Distinct from AddVariable, so a switch over panel kinds needs its own case.
    /// </summary>
    AddApiToken,

    /// <summary>Populated from the registry; editable; Favourite checkbox always visible.</summary>
    EditVariable,

    /// <summary>
    /// Likewise distinct from EditVariable.
    /// </summary>
    EditApiToken,

    /// <summary>Read-only participating-entry context.</summary>
    ViewPath,
}
