namespace EnvironmentManager.Core.Models;

/// <summary>Storable value categories; other registry value types are surfaced as unsupported rather than guessed.</summary>
public enum EnvironmentValueKind
{
    String,
    ExpandString,
    /// <summary>
    /// EnvironmentVariableRecord rejects this kind unless it comes with a reason.
    /// </summary>
    Unsupported,
}
