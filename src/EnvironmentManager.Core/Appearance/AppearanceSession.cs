namespace EnvironmentManager.Core.Appearance;

/// <summary>The single place appearance choices reach the operating system. It starts from the stored
/// preference so a restart keeps the chosen title-bar theme, and it holds the current choice so composition applies one theme without a second switch surface.</summary>
public sealed class AppearanceSession
{
    private readonly IAppearanceStore _store;
    private readonly IThemeApplicator _applicator;
    private ThemeKind _theme;

    private AppearanceSession(IAppearanceStore store, IThemeApplicator applicator, ThemeKind theme)
    {
        _store = store;
        _applicator = applicator;
        _theme = theme;
    }

    public ThemeKind Theme => _theme;

    /// <summary>Opens a session by loading the stored preference and applying it, so a restart keeps the chosen title-bar theme rather than reverting.</summary>
    public static AppearanceSession Open(IAppearanceStore store, IThemeApplicator applicator)
    {
        ArgumentNullException.ThrowIfNull(store);
        ArgumentNullException.ThrowIfNull(applicator);
        var stored = store.Load();
        applicator.Apply(stored.Theme);
        return new AppearanceSession(store, applicator, stored.Theme);
    }

    /// <summary>Records and applies a theme. Choosing the already-applied theme is a no-op, so repeated activation does not redo work.</summary>
    public void Choose(ThemeKind theme)
    {
        // Returning before the store or the applicator is touched means a repeat choice writes
        // nothing and reapplies nothing.
        if (theme == _theme)
        {
            return;
        }

        // Save runs first: if it throws, the theme is neither applied nor recorded, so this
        // session still matches the stored preference.
        _store.Save(new AppearancePreference(theme));
        _applicator.Apply(theme);
        _theme = theme;
    }
}
