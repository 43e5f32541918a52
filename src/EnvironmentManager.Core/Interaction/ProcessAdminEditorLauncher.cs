using System.ComponentModel;
using System.Diagnostics;

namespace EnvironmentManager.Core.Interaction;

/// <summary>Starts this executable again, elevated through the shell's "runas" verb, as the administrator editor.</summary>
public sealed class ProcessAdminEditorLauncher : IAdminEditorLauncher
{
    /// <summary>The command-line argument that starts the program as the administrator editor.</summary>
    public const string AdminEditorArgument = "--admin-editor";

    /// <summary>
    /// The Win32 ERROR_CANCELLED code, reported when the user declines the consent prompt.
    /// </summary>
    private const int ErrorCancelled = 1223;

    private readonly string _executablePath;

    public ProcessAdminEditorLauncher(string executablePath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(executablePath);
        _executablePath = executablePath;
    }

    public AdminLaunchResult Launch()
    {
        // A Verb takes effect only with UseShellExecute set to true; without it "runas" would be
        // ignored.
        var startInfo = new ProcessStartInfo(_executablePath, AdminEditorArgument)
        {
            UseShellExecute = true,
            // Only Windows knows the "runas" verb; elsewhere the shell starts the program as it is.
            Verb = OperatingSystem.IsWindows() ? "runas" : string.Empty,
        };

        try
        {
            // Only this Process handle is disposed; the started editor keeps running, and just its
            // id is returned.
            using var process = Process.Start(startInfo);
            return process is null
                ? new AdminLaunchResult(AdminLaunchStatus.Failed, "Could not open the administrator editor.")
                : new AdminLaunchResult(AdminLaunchStatus.Started, "Opened the administrator editor.", process.Id);
        }
        catch (Win32Exception ex) when (ex.NativeErrorCode == ErrorCancelled)
        {
            // This filter runs first, so a declined prompt never reaches the generic failure
            // branch below.
            return new AdminLaunchResult(AdminLaunchStatus.Cancelled, "The administrator editor was not opened. Administrator permission was declined.");
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException or PlatformNotSupportedException)
        {
            // Exception types outside this list propagate to the caller.
            return new AdminLaunchResult(AdminLaunchStatus.Failed, $"Could not open the administrator editor ({ex.GetType().Name}).");
        }
    }
}
