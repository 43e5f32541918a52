// Stand-in for the Windows registry (Microsoft.Win32.Registry and RegistryKey) on builds that are not on Windows,
// where the framework's registry only throws. It holds just the members Environment Manager calls. Each key is a
// folder under $WINDOWS_REGISTRY_DIR (default: a windows-registry folder in LocalApplicationData), and the key's
// values live in one JSON file (name, kind, data) that is re-read on every call. Value names are case-insensitive.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Microsoft.Win32;

/// <summary>The two hives the program opens.</summary>
public static class Registry
{
    public static readonly RegistryKey CurrentUser = new("HKEY_CURRENT_USER", writable: false);

    public static readonly RegistryKey LocalMachine = new("HKEY_LOCAL_MACHINE", writable: false);
}

/// <summary>The registry's value types, with Windows' names and numbers.</summary>
public enum RegistryValueKind
{
    None = -1,
    Unknown = 0,
    String = 1,
    ExpandString = 2,
    Binary = 3,
    DWord = 4,
    MultiString = 7,
    QWord = 11,
}

public enum RegistryValueOptions
{
    None = 0,
    DoNotExpandEnvironmentNames = 1,
}

/// <summary>One registry key, kept as a folder with a values file.</summary>
public sealed class RegistryKey : IDisposable
{
    private const string ValuesFileName = "values.json";

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Converters = { new JsonStringEnumConverter() },
    };

    private readonly string _path;
    private readonly bool _writable;
    private bool _disposed;

    internal RegistryKey(string path, bool writable)
    {
        _path = path;
        _writable = writable;
    }

    /// <summary>Opens the named subkey, creating it when it is missing.</summary>
    public RegistryKey? OpenSubKey(string name, bool writable)
    {
        ArgumentNullException.ThrowIfNull(name);
        EnsureOpen();
        var key = new RegistryKey(_path + "\\" + name.Trim('\\'), writable);
        // This stub creates the subkey's folder and returns a key even when the subkey did not
        // exist, so it never returns null, unlike the Windows registry, where OpenSubKey gives
        // null for a missing subkey and creates nothing.
        Directory.CreateDirectory(key.Folder);
        return key;
    }

    public string[] GetValueNames() => Load().Select(value => value.Name).ToArray();

    public RegistryValueKind GetValueKind(string name) =>
        Find(Load(), name)?.Kind ?? throw new IOException($"The registry value '{name}' does not exist.");

    public object? GetValue(string name, object? defaultValue, RegistryValueOptions options)
    {
        var value = Find(Load(), name);
        if (value is null)
        {
            return defaultValue;
        }

        return value.Kind switch
        {
            RegistryValueKind.String => value.Data.GetString(),
            RegistryValueKind.ExpandString => options == RegistryValueOptions.DoNotExpandEnvironmentNames
                ? value.Data.GetString()
                : Environment.ExpandEnvironmentVariables(value.Data.GetString() ?? string.Empty),
            RegistryValueKind.DWord => value.Data.GetInt32(),
            RegistryValueKind.QWord => value.Data.GetInt64(),
            RegistryValueKind.MultiString => value.Data.Deserialize<string[]>(),
            _ => value.Data.GetBytesFromBase64(),
        };
    }

    public void SetValue(string name, object value, RegistryValueKind valueKind)
    {
        ArgumentNullException.ThrowIfNull(value);
        EnsureWritable();
        object data = valueKind switch
        {
            RegistryValueKind.String or RegistryValueKind.ExpandString => value.ToString() ?? string.Empty,
            RegistryValueKind.DWord => Convert.ToInt32(value, CultureInfo.InvariantCulture),
            RegistryValueKind.QWord => Convert.ToInt64(value, CultureInfo.InvariantCulture),
            RegistryValueKind.MultiString => (string[])value,
            _ => (byte[])value,
        };

        var values = Load();
        var existing = Find(values, name);
        var stored = new StoredValue(existing?.Name ?? name, valueKind, JsonSerializer.SerializeToElement(data));
        if (existing is null)
        {
            values.Add(stored);
        }
        else
        {
            values[values.IndexOf(existing)] = stored;
        }

        Save(values);
    }

    public void DeleteValue(string name, bool throwOnMissingValue)
    {
        EnsureWritable();
        var values = Load();
        var existing = Find(values, name);
        if (existing is null)
        {
            if (throwOnMissingValue)
            {
                throw new ArgumentException($"No registry value named '{name}' exists.", nameof(name));
            }

            return;
        }

        values.Remove(existing);
        Save(values);
    }

    public void Dispose() => _disposed = true;

    private string Folder
    {
        get
        {
            var root = Environment.GetEnvironmentVariable("WINDOWS_REGISTRY_DIR");
            if (string.IsNullOrWhiteSpace(root))
            {
                root = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "windows-registry");
            }

            return Path.Combine([root, .. _path.Split('\\', StringSplitOptions.RemoveEmptyEntries)]);
        }
    }

    private List<StoredValue> Load()
    {
        EnsureOpen();
        var file = Path.Combine(Folder, ValuesFileName);
        return File.Exists(file)
            ? JsonSerializer.Deserialize<List<StoredValue>>(File.ReadAllText(file), JsonOptions) ?? []
            : [];
    }

    private void Save(List<StoredValue> values)
    {
        Directory.CreateDirectory(Folder);
        File.WriteAllText(Path.Combine(Folder, ValuesFileName), JsonSerializer.Serialize(values, JsonOptions));
    }

    private static StoredValue? Find(List<StoredValue> values, string name) =>
        values.FirstOrDefault(value => string.Equals(value.Name, name, StringComparison.OrdinalIgnoreCase));

    private void EnsureOpen() => ObjectDisposedException.ThrowIf(_disposed, this);

    private void EnsureWritable()
    {
        EnsureOpen();
        if (!_writable)
        {
            throw new UnauthorizedAccessException($"The registry key '{_path}' was not opened for writing.");
        }
    }

    private sealed record StoredValue(string Name, RegistryValueKind Kind, JsonElement Data);
}
