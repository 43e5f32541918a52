using EnvironmentManager.Core.Mutations;

namespace EnvironmentManager.Core.Models;

/// <summary>
/// Decides whether entering a reachable list section should restore the entry
/// panel for a selection that was left closed.
/// </summary>
public static class SectionEntryRestorePolicy
{
    public static SectionEnterRestoreAction Decide(
        EnvironmentVariableRecord? selectedRecord,
        bool panelIsOpen,
        StageCapabilities capabilities)
    {
        // An open panel already reflects the selection, and with no selection there is nothing to
        // restore.
        if (panelIsOpen || selectedRecord is null)
            return SectionEnterRestoreAction.None;

        // Every classification except Close, including Ignore, asks for a reopen. The row is
        // resolved again when the reopen happens.
        return EntryPanelSelectionPolicy.Classify(selectedRecord, capabilities)
               != EntryPanelSelectionAction.Close
            ? SectionEnterRestoreAction.ReopenFromSelectedRow
            : SectionEnterRestoreAction.None;
    }
}
