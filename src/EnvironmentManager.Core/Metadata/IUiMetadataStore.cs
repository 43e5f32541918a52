using EnvironmentManager.Core.Models;

namespace EnvironmentManager.Core.Metadata;

/// <summary>Durable, non-secret presentation facts: favourite identity and masking overrides. Corrupt or unreadable metadata degrades to ordinary visibility and heuristic
/// masking, never to data loss.</summary>
public interface IUiMetadataStore
{
    bool IsFavourite(VariableKey key);

    void SetFavourite(VariableKey key, bool isFavourite);

    /// <summary>Returns the explicit reveal/mask override, or <see langword="null"/> when no durable override exists for the key (heuristic suggestion applies).</summary>
    bool? GetMaskingOverride(VariableKey key);

    /// <summary>
    /// An explicit override replaces the heuristic suggestion for that key from then on.
    /// </summary>
    void SetMaskingOverride(VariableKey key, bool mask);

    /// <summary>Whether UI should mask this variable: explicit override when present, otherwise the heuristic suggestion. Never deletes user data.</summary>
    bool IsMasked(VariableKey key, bool heuristicSuggestion);

    /// <summary>
    /// Holds presentation facts only, favourites and masking overrides, never variable values.
    /// </summary>
    string ExportDebugSnapshot();
}
