namespace EnvironmentManager.Core.Appearance;

/// <summary>The small per-user appearance fact the shipped binary owns. It holds no environment data
/// — only the operator's chosen theme — so a title-bar theme change is never confused with an environment change.</summary>
public readonly record struct AppearancePreference(ThemeKind Theme)
{
    /// <summary>Light mode is the default.</summary>
    public static AppearancePreference Default { get; } = new(ThemeKind.Light);
}
