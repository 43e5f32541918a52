using EnvironmentManager.Core.Interaction;
using EnvironmentManager.Core.Models;
using EnvironmentManager.Core.ViewModels;

namespace EnvironmentManager.Tests;

public sealed class SettingsServicesTests
{
    [Fact]
    public void TheShortcutCardObservesCreatesAndRemovesOnlyItsOwnShortcut()
    {
        using var sandbox = new Sandbox();
        var programs = Directory.CreateDirectory(Path.Combine(sandbox.Folder, "Programs")).FullName;
        // A second shortcut in the same folder shows that removal deletes only the file named by
        // the identity.
        File.WriteAllText(Path.Combine(programs, "Other app.lnk"), "other");
        var service = new StartMenuShortcutService(
            new ShortcutIdentity("Environment Manager.lnk", Path.Combine(sandbox.Folder, "EnvironmentManager.exe")),
            programs);
        var status = new List<string?>();
        var settings = new SettingsViewModel(sandbox.OpenAppearance(), setShellStatus: status.Add, startMenuShortcut: service);

        Assert.Equal(ShortcutPresence.Absent, settings.ShortcutPresence);
        Assert.True(settings.CreateStartMenuShortcutCommand.CanExecute(null));
        Assert.False(settings.RemoveStartMenuShortcutCommand.CanExecute(null));

        // Windows Script Host does not exist here, so creating fails and says so.
        settings.CreateStartMenuShortcutCommand.Execute(null);
        Assert.Equal("Could not create the Start Menu shortcut (PlatformNotSupportedException).", settings.StartMenuShortcutStatusText);
        Assert.Equal(settings.StartMenuShortcutStatusText, status[^1]);
        Assert.Equal(ShortcutPresence.Absent, settings.ShortcutPresence);

        // Any file with this name counts as an installed shortcut. The view model is rebuilt so it
        // picks up the new state.
        File.WriteAllText(Path.Combine(programs, "Environment Manager.lnk"), "shortcut");
        settings = new SettingsViewModel(sandbox.OpenAppearance(), setShellStatus: status.Add, startMenuShortcut: service);
        Assert.Equal("Start Menu shortcut is installed.", settings.StartMenuShortcutStatusText);

        settings.RemoveStartMenuShortcutCommand.Execute(null);

        Assert.Equal("Start Menu shortcut removed.", status[^1]);
        Assert.Equal("Start Menu shortcut is not installed.", settings.StartMenuShortcutStatusText);
        Assert.Equal(["Other app.lnk"], Directory.EnumerateFiles(programs).Select(Path.GetFileName));
        // Removing a shortcut that is already absent reports Converged rather than failing.
        Assert.Equal(ShortcutOpStatus.Converged, service.EnsureAbsent().Status);
    }

    [Fact]
    public async Task OpeningTheAdministratorEditorStartsItAndReloadsWhenItCloses()
    {
        using var sandbox = new Sandbox();
        var script = Path.Combine(sandbox.Folder, "editor.sh");
        File.WriteAllText(script, "#!/bin/sh\nexit 0\n");
        // SetUnixFileMode is unsupported on Windows, so this test runs only on a Unix host. The
        // launcher needs the execute bit to start the script.
        File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var main = sandbox.Standard(new ProcessAdminEditorLauncher(script));
        // This value is written after the window is composed, so only the reload on close can make
        // it appear.
        sandbox.Set(VariableScope.User, "SAVED_BY_ADMIN", "1");

        main.AllVariables.OpenAdministratorEditorCommand.Execute(null);
        Assert.Equal("Opened the administrator editor.", main.StatusMessage);

        // The script exits at once. Poll in 10 ms steps for up to about 5 s so that a reload that
        // never happens fails the assert instead of hanging.
        for (var waited = 0; main.StatusMessage != "Administrator editor closed. Reloaded variables." && waited < 5000; waited += 10)
        {
            await Task.Delay(10);
        }

        Assert.Equal("Administrator editor closed. Reloaded variables.", main.StatusMessage);
        Assert.Equal(["SAVED_BY_ADMIN"], main.AllVariables.VisibleRows.Select(row => row.Name));
    }

    [Fact]
    public void AnAdministratorEditorThatCannotStartReportsWhy()
    {
        using var sandbox = new Sandbox();
        var main = sandbox.Standard(new ProcessAdminEditorLauncher(Path.Combine(sandbox.Folder, "missing.exe")));

        main.AllVariables.OpenAdministratorEditorCommand.Execute(null);

        Assert.Equal("Could not open the administrator editor (Win32Exception).", main.StatusMessage);
    }
}
