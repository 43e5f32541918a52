using EnvironmentManager.Core.Mutations;

namespace EnvironmentManager.Core.Models;

public sealed class EnvironmentVariableRecord
{
    public EnvironmentVariableRecord(
        string name,
        string value,
        VariableScope scope,
        EnvironmentValueKind valueKind,
        bool isFavourite,
        bool suggestMasking,
        string? unsupportedKindLabel = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);

        Name = name;
        Value = value ?? string.Empty;
        Scope = scope;
        ValueKind = valueKind;
        IsFavourite = isFavourite;
        SuggestMasking = suggestMasking;
        UnsupportedKindLabel = unsupportedKindLabel;
    }

    public string Name { get; }

    public string Value { get; }

    public VariableScope Scope { get; }

    public EnvironmentValueKind ValueKind { get; }

    public VariableKey Key => new(Scope, Name);

    public bool IsFavourite { get; }

    public bool SuggestMasking { get; }

    public string? UnsupportedKindLabel { get; }

    public bool IsUnsupported => ValueKind == EnvironmentValueKind.Unsupported;
}

public static class ListDeleteGesturePolicy
{
    /// <summary>
    /// Decides how a list Delete/Del key press should be handled.
    /// </summary>
    public static ListDeleteDisposition Decide(
        EnvironmentVariableRecord? selectedRecord,
        StageCapabilities capabilities)
    {
        if (selectedRecord is null)
            return ListDeleteDisposition.Ignore;

        var selection = EntryPanelSelectionPolicy.Classify(selectedRecord, capabilities);

        return selection is EntryPanelSelectionAction.OpenEditVariable
            or EntryPanelSelectionAction.OpenEditApiToken
            ? ListDeleteDisposition.EnsureEditThenConfirmDelete
            : ListDeleteDisposition.Ignore;
    }
}
