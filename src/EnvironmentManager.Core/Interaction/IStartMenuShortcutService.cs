namespace EnvironmentManager.Core.Interaction;

/// <summary>Outcome of a shortcut operation or observation. A failure message carries no consent wording; the Settings
/// caller maps failure to neutral text in the Settings message label only.</summary>
public sealed record ShortcutOpResult(
    ShortcutOpStatus Status,
    string? Message = null,
    ShortcutPresence Presence = ShortcutPresence.Absent);

/// <summary>Stable/Dev Start Menu shortcut management for this build only.</summary>
public interface IStartMenuShortcutService
{
    /// <summary>Channel identity this service manages.</summary>
    ShortcutIdentity Identity { get; }

    /// <summary>Observes this channel's shortcut without creating or deleting anything
    /// (Settings open must not change Start Menu state).</summary>
    ShortcutOpResult Observe();

    /// <summary>Ensures exactly this channel's shortcut is present, leaving unrelated shortcuts untouched.</summary>
    ShortcutOpResult EnsurePresent();

    /// <summary>No-op convergence when absent; removal of this channel's shortcut when present.</summary>
    ShortcutOpResult EnsureAbsent();
}
