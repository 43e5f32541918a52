/*
 * Keeps favourites and masking overrides only in memory, keyed by the "Scope:Name" text from
 * VariableKey.ToString and compared ignoring case. Nothing outlives the instance.
 */
using EnvironmentManager.Core.Models;

namespace EnvironmentManager.Core.Metadata;

public sealed class MemoryUiMetadataStore : IUiMetadataStore
{
    private readonly HashSet<string> _favourites = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, bool> _maskOverrides = new(StringComparer.OrdinalIgnoreCase);

    public bool IsFavourite(VariableKey key)
    {
        return _favourites.Contains(key.ToString());
    }

    public void SetFavourite(VariableKey key, bool isFavourite)
    {
        var id = key.ToString();
        if (isFavourite) _favourites.Add(id);
        else _favourites.Remove(id);
    }

    public bool? GetMaskingOverride(VariableKey key)
    {
        return _maskOverrides.TryGetValue(key.ToString(), out var mask)
            ? mask
            : null;
    }

    public void SetMaskingOverride(VariableKey key, bool mask)
    {
        _maskOverrides[key.ToString()] = mask;
    }

    /// <summary>
    /// Uses the same precedence as the file-backed store: a stored override decides, and otherwise
    /// the heuristic flag is returned.
    /// </summary>
    public bool IsMasked(VariableKey key, bool heuristicSuggestion)
    {
        return GetMaskingOverride(key) ?? heuristicSuggestion;
    }

    public string ExportDebugSnapshot()
    {
        // Reports counts only, for example {"favourites":2,"masks":1}, and never any names.
        return $"{{\"favourites\":{_favourites.Count},\"masks\":{_maskOverrides.Count}}}";
    }
}
