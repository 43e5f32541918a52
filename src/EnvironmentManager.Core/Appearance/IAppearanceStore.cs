namespace EnvironmentManager.Core.Appearance;

/// <summary>Durable per-user appearance for the shipped binary. A missing or unreadable store
/// reports the default; a write failure surfaces to the caller. The store owns no environment data — only the operator's chosen theme.</summary>
public interface IAppearanceStore
{
    AppearancePreference Load();

    /// <summary>
    /// Save may throw; the caller sees the failure instead of a silent loss.
    /// </summary>
    void Save(AppearancePreference preference);
}
