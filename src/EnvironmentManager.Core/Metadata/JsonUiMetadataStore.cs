/*
 * Keeps favourite flags and masking overrides for each variable in memory and mirrors them to
 * ui-metadata.json in the given directory. The file is read once, in the constructor. Each setter
 * changes the in-memory document under one lock and rewrites the whole file before releasing that
 * lock. Loading and saving both scan the raw JSON for value-like property names and refuse to go
 * on when one appears, so the file carries only scopes, names and flags.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using EnvironmentManager.Core.Models;

namespace EnvironmentManager.Core.Metadata;

public sealed class JsonUiMetadataStore : IUiMetadataStore
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    private readonly string _filePath;
    /// <summary>
    /// Guards _document, which setters change in place and which is serialized on every write and
    /// snapshot.
    /// </summary>
    private readonly object _gate = new();
    private MetadataDocument _document;

    public JsonUiMetadataStore(string directoryPath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(directoryPath);

        Directory.CreateDirectory(directoryPath);
        _filePath = System.IO.Path.Combine(directoryPath, "ui-metadata.json");
        _document = LoadOrCreate();
    }

    public bool IsFavourite(VariableKey key)
    {
        lock (_gate)
        {
            var entry = Find(key);
            return entry?.IsFavourite ?? false;
        }
    }

    public void SetFavourite(VariableKey key, bool isFavourite)
    {
        lock (_gate)
        {
            var entry = GetOrAdd(key);
            entry.IsFavourite = isFavourite;
            Persist();
        }
    }

    public bool? GetMaskingOverride(VariableKey key)
    {
        lock (_gate)
        {
            var entry = Find(key);
            return entry?.MaskOverride;
        }
    }

    public void SetMaskingOverride(VariableKey key, bool mask)
    {
        lock (_gate)
        {
            var entry = GetOrAdd(key);
            entry.MaskOverride = mask;
            Persist();
        }
    }

    /// <summary>
    /// A stored override wins over the heuristic. With MaskOverride false, a name the heuristic
    /// flags is still shown unmasked. With no entry or no override, the heuristic decides.
    /// </summary>
    public bool IsMasked(VariableKey key, bool heuristicSuggestion)
    {
        return GetMaskingOverride(key) ?? heuristicSuggestion;
    }

    public string ExportDebugSnapshot()
    {
        lock (_gate)
        {
            return JsonSerializer.Serialize(_document, JsonOptions);
        }
    }

    private MetadataEntry? Find(VariableKey key)
    {
        // Scope must match its enum text exactly, while the name is matched ignoring case, so a
        // lookup for "path" in User scope finds an entry stored as "Path".
        return _document.Entries.FirstOrDefault(entry =>
            entry.Scope == key.Scope.ToString()
            && string.Equals(entry.Name, key.Name, StringComparison.OrdinalIgnoreCase));
    }

    private MetadataEntry GetOrAdd(VariableKey key)
    {
        var existing = Find(key);
        if (existing is not null) return existing;

        var entry = new MetadataEntry
        {
            Scope = key.Scope.ToString(),
            Name = key.Name
        };
        _document.Entries.Add(entry);
        return entry;
    }

    /// <summary>
    /// A missing file yields an empty document, but a file with forbidden fields throws out of the
    /// constructor rather than being replaced.
    /// </summary>
    private MetadataDocument LoadOrCreate()
    {
        if (!File.Exists(_filePath))
            return new MetadataDocument();

        var json = File.ReadAllText(_filePath);
        if (ContainsForbiddenValueFields(json))
            throw new InvalidOperationException(
                "UI metadata file contains forbidden value fields and will not be loaded.");

        try
        {
            return JsonSerializer.Deserialize<MetadataDocument>(json, JsonOptions)
                   ?? new MetadataDocument();
        }
        catch (JsonException)
        {
            // Corrupt metadata degrades to no favourites and heuristic masking (IUiMetadataStore).
            return new MetadataDocument();
        }
    }

    private void Persist()
    {
        var json = JsonSerializer.Serialize(_document, JsonOptions);
        if (ContainsForbiddenValueFields(json))
            throw new InvalidOperationException("Refusing to write UI metadata that appears to contain values.");

        File.WriteAllText(_filePath, json);
    }

    internal static bool ContainsForbiddenValueFields(string json)
    {
        // These are plain case-insensitive substring tests on the serialized text, so a property
        // named "Value" anywhere in the document also counts.
        return json.Contains("\"value\":", StringComparison.OrdinalIgnoreCase)
               || json.Contains("\"rawValue\":", StringComparison.OrdinalIgnoreCase)
               || json.Contains("\"secret\":", StringComparison.OrdinalIgnoreCase);
    }

    private sealed class MetadataDocument
    {
        public List<MetadataEntry> Entries { get; set; } = [];
    }

    private sealed class MetadataEntry
    {
        public string Scope { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public bool IsFavourite { get; set; }

        /// <summary>
        /// Null is left out when writing, so an entry without an override stores no maskOverride
        /// key and reads back as null.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public bool? MaskOverride { get; set; }
    }
}
