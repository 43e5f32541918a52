namespace EnvironmentManager.Core.Interaction;

/// <summary>
/// Elevated editor launcher (DevEnvironmentDocument §7.11; DevelopmentPlan.md Stage 5).
/// </summary>
public interface IAdminEditorLauncher
{
    AdminLaunchResult Launch();
}
