namespace EnvironmentManager.Core.Models;

/// <summary>Which bottom entry-area content is displayed.</summary>
public enum EntryPanelKind
{
    /// <summary>Nothing selected — My Variables shows featured instructions (§9.1).</summary>
    Closed,

    /// <summary>Add mode: required Favourite checkbox and OK (DevelopmentPlan.md Stage 4). No secret masking.</summary>
    AddVariable,

    AddApiToken,

    /// <summary>Stage 4: populated from the registry; editable; Favourite checkbox always visible.</summary>
    EditVariable,

    EditApiToken,

    /// <summary>Stage 4: read-only participating-entry context (GENERAL_REQUEST_019).</summary>
    ViewPath,
}
