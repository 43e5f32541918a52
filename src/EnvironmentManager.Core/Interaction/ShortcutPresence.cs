namespace EnvironmentManager.Core.Interaction;

/// <summary>Observed presence of this channel's Start Menu shortcut.</summary>
public enum ShortcutPresence
{
    /// <summary>
    /// This is the observed state only; it does not report whether an operation succeeded.
    /// </summary>
    Absent,

    Present,
}
