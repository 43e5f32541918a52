namespace EnvironmentManager.Core.Interaction;

/// <summary>Keeps this build's own Start Menu shortcut in the programs folder. Other files in the folder are never touched.
/// The shortcut is written by Windows Script Host (<c>WScript.Shell</c>) over COM, which exists only on Windows.</summary>
public sealed class StartMenuShortcutService : IStartMenuShortcutService
{
    private readonly string _programsFolder;

    public StartMenuShortcutService(ShortcutIdentity identity, string programsFolder)
    {
        ArgumentNullException.ThrowIfNull(identity);
        ArgumentException.ThrowIfNullOrWhiteSpace(programsFolder);
        Identity = identity;
        _programsFolder = programsFolder;
    }

    public ShortcutIdentity Identity { get; }

    private string ShortcutPath => System.IO.Path.Combine(_programsFolder, Identity.ShortcutFileName);

    /// <summary>
    /// Observe only checks whether the file exists, so its status is always Converged.
    /// </summary>
    public ShortcutOpResult Observe() => new(ShortcutOpStatus.Converged, Presence: ObservePresence());

    public ShortcutOpResult EnsurePresent()
    {
        try
        {
            // The lookup returns null off Windows or without the Script Host; the catch below
            // turns that into a Failed result.
            var shellType = Type.GetTypeFromProgID("WScript.Shell")
                ?? throw new PlatformNotSupportedException("Windows Script Host is not available.");
            // dynamic drives the COM object late-bound, with no interop assembly.
            dynamic shell = Activator.CreateInstance(shellType)!;
            dynamic shortcut = shell.CreateShortcut(ShortcutPath);
            shortcut.TargetPath = Identity.TargetExecutablePath;
            // The working directory is the executable's folder, or empty when the path has no
            // directory part.
            shortcut.WorkingDirectory = System.IO.Path.GetDirectoryName(Identity.TargetExecutablePath) ?? string.Empty;
            shortcut.Save();
        }
        catch (Exception ex)
        {
            // Any exception, COM errors included, becomes Failed, together with whatever presence
            // is on disk afterwards.
            return new ShortcutOpResult(
                ShortcutOpStatus.Failed,
                $"Could not create the Start Menu shortcut ({ex.GetType().Name}).",
                ObservePresence());
        }

        // Success is judged by the file existing afterwards, not by Save returning.
        return ObservePresence() == ShortcutPresence.Present
            ? new ShortcutOpResult(ShortcutOpStatus.Converged, Presence: ShortcutPresence.Present)
            : new ShortcutOpResult(ShortcutOpStatus.Failed, "The Start Menu shortcut was not created.");
    }

    public ShortcutOpResult EnsureAbsent()
    {
        try
        {
            // File.Delete does nothing when the file is missing, so removing an absent shortcut
            // still converges.
            File.Delete(ShortcutPath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return new ShortcutOpResult(
                ShortcutOpStatus.Failed,
                $"Could not remove the Start Menu shortcut ({ex.GetType().Name}).",
                ObservePresence());
        }

        return new ShortcutOpResult(ShortcutOpStatus.Converged, Presence: ShortcutPresence.Absent);
    }

    private ShortcutPresence ObservePresence() =>
        File.Exists(ShortcutPath) ? ShortcutPresence.Present : ShortcutPresence.Absent;
}
