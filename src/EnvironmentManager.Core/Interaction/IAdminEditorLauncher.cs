namespace EnvironmentManager.Core.Interaction;

/// <summary>
/// Elevated editor launcher.
/// </summary>
public interface IAdminEditorLauncher
{
    /// <summary>
    /// A declined prompt or failed start comes back as a status.
    /// </summary>
    AdminLaunchResult Launch();
}
