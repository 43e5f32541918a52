/*
 * Keeps an array of column widths for each list id, with list ids compared ordinally and
 * case-sensitively. Updates work by copying: With builds a new dictionary with one entry replaced
 * and returns a new instance, so the original is left unchanged.
 */
namespace EnvironmentManager.Core.Layout;

/// <summary>
/// Persisted column widths per list-view id.
/// </summary>
public sealed class ColumnWidths
{
    private readonly Dictionary<string, IReadOnlyList<double>> _byListId;

    public ColumnWidths()
        : this(new Dictionary<string, IReadOnlyList<double>>(StringComparer.Ordinal))
    {
    }

    public ColumnWidths(IReadOnlyDictionary<string, IReadOnlyList<double>> byListId)
    {
        ArgumentNullException.ThrowIfNull(byListId);
        _byListId = new Dictionary<string, IReadOnlyList<double>>(byListId, StringComparer.Ordinal);
    }

    public IReadOnlyDictionary<string, IReadOnlyList<double>> ByListId => _byListId;

    public bool TryGet(string listId, out IReadOnlyList<double> widths)
    {
        return _byListId.TryGetValue(listId, out widths!);
    }

    /// <summary>
    /// The widths are copied with ToArray, so later edits to the caller's list do not change the
    /// stored entry.
    /// </summary>
    public ColumnWidths With(string listId, IReadOnlyList<double> widths)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(listId);
        ArgumentNullException.ThrowIfNull(widths);

        var clone = new Dictionary<string, IReadOnlyList<double>>(_byListId, StringComparer.Ordinal)
        {
            [listId] = widths.ToArray()
        };

        return new ColumnWidths(clone);
    }
}
