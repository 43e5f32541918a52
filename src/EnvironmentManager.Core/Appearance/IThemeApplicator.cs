namespace EnvironmentManager.Core.Appearance;

/// <summary>Applies a theme to the whole Windows process (Specification_Rev6.md §"Reference implementation notes", §23).
/// A headless host applies it to nothing.</summary>
public interface IThemeApplicator
{
    void Apply(ThemeKind theme);
}
