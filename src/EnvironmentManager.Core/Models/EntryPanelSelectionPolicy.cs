/*
 * Turns an activated list row into a panel action in a fixed order. PATH names are checked first,
 * then unsupported rows and scopes the stage cannot persist, and finally the masking heuristic
 * chooses between the API token editor and the plain variable editor. For example, a User-scope
 * "GITHUB_TOKEN" with CanPersistVariables true opens the token editor.
 */
using EnvironmentManager.Core.Metadata;
using EnvironmentManager.Core.Mutations;

namespace EnvironmentManager.Core.Models;

/// <summary>
/// Decides how activating a section list row should affect the shared entry panel.
/// </summary>
public static class EntryPanelSelectionPolicy
{
    public static EntryPanelSelectionAction Classify(
        EnvironmentVariableRecord record,
        StageCapabilities capabilities)
    {
        ArgumentNullException.ThrowIfNull(record);
        ArgumentNullException.ThrowIfNull(capabilities);

        // PATH is checked before capabilities, so a supported PATH opens its view even when its
        // scope cannot be persisted.
        if (VariableValidation.IsPathName(record.Name))
            return record.IsUnsupported
                ? EntryPanelSelectionAction.Close
                : EntryPanelSelectionAction.OpenViewPath;

        if (record.IsUnsupported || !CanPersistScope(record.Scope, capabilities))
            return EntryPanelSelectionAction.Close;

        return MaskingHeuristics.SuggestsMasking(record.Name)
            ? EntryPanelSelectionAction.OpenEditApiToken
            : EntryPanelSelectionAction.OpenEditVariable;
    }

    private static bool CanPersistScope(VariableScope scope, StageCapabilities capabilities)
    {
        return scope switch
        {
            VariableScope.User => capabilities.CanPersistVariables,
            VariableScope.System => capabilities.CanPersistSystemVariables,
            _ => false
        };
    }
}
