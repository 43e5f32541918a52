/*
 * Maps each entry panel kind to the set of footer controls it shows. The Add and Edit layouts
 * differ only in ShowDelete, and the variable and API token forms share identical flags. The PATH
 * view turns off value editing, saving, favouriting and dirty tracking and shows only the
 * edit-path button. Closed and any unlisted kind fall back to default, where every flag is false.
 */
namespace EnvironmentManager.Core.Models;

/// <summary>
/// Toolbar surface for the right-hand entry panel's footer and buttons. Derived
/// from <see cref="EntryPanelKind" /> via <see cref="For" />.
/// </summary>
public readonly record struct EntryPanelChrome(
    bool ShowValueEditor,
    bool ShowSave,
    bool ShowDelete,
    bool ShowEditPath,
    bool ShowFavouriteToggle,
    bool AllowDirtyTracking)
{
    public static EntryPanelChrome For(EntryPanelKind kind)
    {
        return kind switch
        {
            EntryPanelKind.Closed => default,
            EntryPanelKind.AddVariable => new EntryPanelChrome(
                ShowValueEditor: true,
                ShowSave: true,
                ShowDelete: false,
                ShowEditPath: false,
                ShowFavouriteToggle: true,
                AllowDirtyTracking: true),
            EntryPanelKind.AddApiToken => new EntryPanelChrome(
                ShowValueEditor: true,
                ShowSave: true,
                ShowDelete: false,
                ShowEditPath: false,
                ShowFavouriteToggle: true,
                AllowDirtyTracking: true),
            EntryPanelKind.EditVariable => new EntryPanelChrome(
                ShowValueEditor: true,
                ShowSave: true,
                ShowDelete: true,
                ShowEditPath: false,
                ShowFavouriteToggle: true,
                AllowDirtyTracking: true),
            EntryPanelKind.EditApiToken => new EntryPanelChrome(
                ShowValueEditor: true,
                ShowSave: true,
                ShowDelete: true,
                ShowEditPath: false,
                ShowFavouriteToggle: true,
                AllowDirtyTracking: true),
            EntryPanelKind.ViewPath => new EntryPanelChrome(
                ShowValueEditor: false,
                ShowSave: false,
                ShowDelete: false,
                ShowEditPath: true,
                ShowFavouriteToggle: false,
                AllowDirtyTracking: false),
            _ => default
        };
    }
}
