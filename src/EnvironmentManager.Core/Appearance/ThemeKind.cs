namespace EnvironmentManager.Core.Appearance;

/// <summary>The two whole-application skins the shipped binary offers. Light is the default.
/// The choice is cosmetic: it never changes environment data or its trust level.</summary>
public enum ThemeKind
{
    /// <summary>Light appearance — the default.</summary>
    Light,

    /// <summary>Native dark appearance.</summary>
    Dark,
}
