namespace EnvironmentManager.Core.Appearance;

/// <summary>Applies a theme to the whole Windows process.
/// A headless host applies it to nothing.</summary>
public interface IThemeApplicator
{
    /// <summary>
    /// Called once when a session opens and again on each real theme change.
    /// </summary>
    void Apply(ThemeKind theme);
}
