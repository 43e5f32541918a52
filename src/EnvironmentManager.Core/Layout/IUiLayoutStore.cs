namespace EnvironmentManager.Core.Layout;

/// <summary>Durable facts shared by every user interface to retain. Layout is cosmetic and must never
/// grant Apply, Save, or Elevate.</summary>
public interface IUiLayoutStore
{
    /// <summary>
    /// A layout holds only column widths, so loading one changes no permissions.
    /// </summary>
    UiLayout Load();

    void Save(UiLayout layout);
}
