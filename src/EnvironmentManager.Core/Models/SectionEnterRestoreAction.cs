namespace EnvironmentManager.Core.Models;

/// <summary>Enter-to-edit restore classification (Specification_Rev6.md, "Enter-to-edit restore contract";
/// DevelopmentPlan.md Stage 10 Gate S10-3; ADR_0027).</summary>
public enum SectionEnterRestoreAction
{
    /// <summary>No action.</summary>
    None,

    /// <summary>Reopen the edit panel only when the selected row resolves to a valid match; clear visible selection otherwise.</summary>
    ReopenFromSelectedRow,
}
