using System.Text.Json;

namespace EnvironmentManager.Core.Appearance;

/// <summary>Single-document JSON store for the operator's theme. One file holds one preference; a write
/// replaces it whole. Corrupt or unknown-theme content reports the default rather than failing, because the theme
/// is cosmetic and must never block startup.</summary>
public sealed class JsonAppearanceStore : IAppearanceStore
{
    /// <summary>
    /// Reads and writes share these options, so the property is written and read as "theme".
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    private readonly string _filePath;
    /// <summary>
    /// One lock serializes Load and Save on this instance, so a read never overlaps a write from
    /// the same store.
    /// </summary>
    private readonly object _gate = new();

    public JsonAppearanceStore(string directoryPath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(directoryPath);

        // Creating the directory here lets Save write without checking for the folder first.
        Directory.CreateDirectory(directoryPath);
        _filePath = System.IO.Path.Combine(directoryPath, "appearance.json");
    }

    public AppearancePreference Load()
    {
        lock (_gate)
        {
            // No file yet means nothing was ever saved, so the default is reported without
            // reading.
            if (!File.Exists(_filePath))
            {
                return AppearancePreference.Default;
            }

            try
            {
                var json = File.ReadAllText(_filePath);
                var document = JsonSerializer.Deserialize<AppearanceDocument>(json, JsonOptions);
                // A JSON null literal deserializes to null; that and an unusable theme name both
                // fall back to the default.
                if (document is null || !TryParseTheme(document.Theme, out var theme))
                {
                    return AppearancePreference.Default;
                }

                return new AppearancePreference(theme);
            }
            catch (JsonException)
            {
                return AppearancePreference.Default;
            }
            catch (IOException)
            {
                return AppearancePreference.Default;
            }
        }
    }

    public void Save(AppearancePreference preference)
    {
        lock (_gate)
        {
            // The enum name is written, for example "Dark", so the file stays readable by hand.
            var document = new AppearanceDocument { Theme = preference.Theme.ToString() };
            var json = JsonSerializer.Serialize(document, JsonOptions);
            File.WriteAllText(_filePath, json);
        }
    }

    /// <summary>Accepts a supported theme name case-insensitively; anything else is treated as unset rather than guessed, so a hand-edited or future value never
    /// silently maps to the wrong theme.</summary>
    private static bool TryParseTheme(string? raw, out ThemeKind theme)
    {
        if (!string.IsNullOrWhiteSpace(raw)
            && Enum.TryParse<ThemeKind>(raw, ignoreCase: true, out theme)
            && Enum.IsDefined(theme))
        {
            return true;
        }

        theme = ThemeKind.Light;
        return false;
    }

    private sealed class AppearanceDocument
    {
        /// <summary>
        /// A missing property keeps "Light", so an empty object {} loads as the default theme.
        /// </summary>
        public string Theme { get; set; } = ThemeKind.Light.ToString();
    }
}
