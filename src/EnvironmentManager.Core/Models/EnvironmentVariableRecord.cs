using EnvironmentManager.Core.Mutations;

namespace EnvironmentManager.Core.Models;

/// <summary>Immutable row shown in the record list. Values remain in the registry scope only; this profile never copies secrets to disk — metadata stores names and flags only.</summary>
public sealed class EnvironmentVariableRecord
{
    public EnvironmentVariableRecord(
        string name,
        string value,
        VariableScope scope,
        EnvironmentValueKind valueKind = EnvironmentValueKind.String,
        bool isFavourite = false,
        bool isMasked = false,
        string? unsupportedReason = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);

        // Only Unsupported needs a reason. Other kinds may still pass one, and it is stored as
        // UnsupportedKindLabel.
        if (valueKind == EnvironmentValueKind.Unsupported && string.IsNullOrWhiteSpace(unsupportedReason))
        {
            throw new ArgumentException("Unsupported values need a diagnostic reason.", nameof(unsupportedReason));
        }

        Name = name;
        // A null value becomes an empty string, so Value is never null.
        Value = value ?? string.Empty;
        Scope = scope;
        ValueKind = valueKind;
        IsFavourite = isFavourite;
        // This is only a suggestion from the caller, not the final masking decision.
        SuggestMasking = isMasked;
        UnsupportedKindLabel = unsupportedReason;
    }

    public string Name { get; }

    public string Value { get; }

    public VariableScope Scope { get; }

    public EnvironmentValueKind ValueKind { get; }

    /// <summary>
    /// Built anew on each access. It cannot throw, because the constructor already rejects blank
    /// names.
    /// </summary>
    public VariableKey Key => new(Scope, Name);

    public bool IsFavourite { get; }

    public bool SuggestMasking { get; }

    /// <summary>Set when the Registry type is not <see cref="EnvironmentValueKind.String"/> or <see cref="EnvironmentValueKind.ExpandString"/>.</summary>
    public string? UnsupportedKindLabel { get; }

    public bool IsUnsupported => ValueKind == EnvironmentValueKind.Unsupported;
}

/// <summary>
/// Delete acts only when the selection would open an edit panel. Rows that would close, be ignored
/// or open PATH view do nothing.
/// </summary>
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
