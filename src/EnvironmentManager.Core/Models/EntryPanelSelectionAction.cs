namespace EnvironmentManager.Core.Models;

/// <summary>Outcome of table selection in My Variables while the entry area is in a non-Add panel mode. Clearing selection is not a content change —
/// it never prompts.</summary>
public enum EntryPanelSelectionAction
{
    Ignore,

    /// <summary>
    /// This is the only action SectionEntryRestorePolicy treats as not reopening.
    /// </summary>
    Close,

    OpenEditVariable,

    OpenEditApiToken,

    OpenViewPath,
}
