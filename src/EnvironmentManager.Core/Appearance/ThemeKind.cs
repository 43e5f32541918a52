namespace EnvironmentManager.Core.Appearance;

/// <summary>The two whole-application skins the shipped binary offers (Specification_Rev6.md §"Reference implementation notes"). Light is the default
/// (ADR_0010). The choice is cosmetic: it never changes environment data or its trust level.</summary>
public enum ThemeKind
{
    /// <summary>Light appearance — the default.</summary>
    Light,

    /// <summary>Native dark appearance.</summary>
    Dark,
}
