/*
 * Flags a variable name for masking when it contains any of a few credential words anywhere,
 * ignoring case. For example, "DB_Password_File" matches, while null or blank names return false.
 */
namespace EnvironmentManager.Core.Metadata;

public static class MaskingHeuristics
{
    public static bool SuggestsMasking(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) return false;

        return ContainsIgnoreCase(name, "token")
               || ContainsIgnoreCase(name, "password")
               || ContainsIgnoreCase(name, "secret")
               || ContainsIgnoreCase(name, "api_key")
               || ContainsIgnoreCase(name, "apikey");
    }

    private static bool ContainsIgnoreCase(string haystack, string needle)
    {
        return haystack.Contains(needle, StringComparison.OrdinalIgnoreCase);
    }
}
