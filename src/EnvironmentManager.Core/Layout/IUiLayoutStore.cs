namespace EnvironmentManager.Core.Layout;

/// <summary>Durable facts shared by every user interface to retain (DevEnvironmentDocument §7.16). Layout is cosmetic and must never
/// grant Apply, Save, or Elevate.</summary>
public interface IUiLayoutStore
{
    UiLayout Load();

    void Save(UiLayout layout);
}
