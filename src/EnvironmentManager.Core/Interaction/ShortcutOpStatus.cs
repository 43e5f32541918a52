namespace EnvironmentManager.Core.Interaction;

/// <summary>Whether a shortcut operation reached the requested state.</summary>
public enum ShortcutOpStatus
{
    /// <summary>
    /// The requested state was reached; there is no separate partial-success value.
    /// </summary>
    Converged,

    Failed,
}
