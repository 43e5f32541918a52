/*
 * Exercises MainViewModel end to end over a fresh Sandbox per test, so no test shares registry
 * keys or a temp folder with another. The tests cover the administrator editor sending variable
 * and PATH saves to the registry key of the right scope, the sample-data factory, and the discard
 * prompt when leaving a section or tab with an unsaved entry panel. They also cover the theme
 * choice persisting in appearance.json. Within a test the order of steps matters, because later
 * assertions read state left by earlier commands.
 */
using EnvironmentManager.Core.Appearance;
using EnvironmentManager.Core.Models;
using EnvironmentManager.Core.ViewModels;
using Microsoft.Win32;

namespace EnvironmentManager.Tests;

public sealed class ShellTests
{
    [Fact]
    public void TheAdministratorEditorSavesSystemVariablesAndSystemPathThroughTheScopeRouters()
    {
        using var sandbox = new Sandbox();
        // Path is seeded in System scope as ExpandString, so the PATH save later in the test
        // appends to this single entry and yields the two folders joined by a semicolon.
        sandbox.Set(VariableScope.System, "Path", @"C:\Windows", RegistryValueKind.ExpandString);
        sandbox.Set(VariableScope.User, "EDITOR", "code");
        var main = sandbox.AdminEditor();

        Assert.Equal("Environment Manager — Administrator editor", main.WindowTitle);
        Assert.True(main.IsAllVariables);
        Assert.Equal(VariableScope.System, main.AllVariables.ActiveTab);

        // The admin editor opens on the System tab, so the new-variable panel takes System scope;
        // the User read after saving confirms the value did not also land in the user key.
        main.AllVariables.OpenAddVariableCommand.Execute(null);
        var panel = main.AllVariables.EntryPanel;
        Assert.Equal(VariableScope.System, panel.Scope);
        panel.Name = "JAVA_HOME";
        panel.Value = @"C:\Java";
        panel.SaveCommand.Execute(null);
        Assert.Equal(@"C:\Java", sandbox.Read(VariableScope.System, "JAVA_HOME"));
        Assert.Null(sandbox.Read(VariableScope.User, "JAVA_HOME"));
        Assert.StartsWith("Saved system variable 'JAVA_HOME'.", main.StatusMessage);

        // The User tab holds one row, EDITOR; selecting it loads the same EntryPanel held in
        // panel, so setting Value edits EDITOR rather than adding a variable.
        main.AllVariables.IsUserTab = true;
        main.AllVariables.SelectedRow = main.AllVariables.VisibleRows.Single();
        panel.Value = "vim";
        panel.SaveCommand.Execute(null);
        Assert.Equal("vim", sandbox.Read(VariableScope.User, "EDITOR"));

        main.NavigatePathEditorCommand.Execute(null);
        var path = main.PathEditor;
        Assert.Equal(VariableScope.System, path.ActiveScope);
        // The added folder's text is set through SelectedFolderText, and saving joins entries in
        // order: C:\Windows then C:\Java\bin.
        path.AddFolderCommand.Execute(null);
        path.SelectedFolderText = @"C:\Java\bin";
        path.SavePathCommand.Execute(null);

        Assert.Equal(@"C:\Windows;C:\Java\bin", sandbox.Read(VariableScope.System, "Path"));
        Assert.StartsWith("Saved system PATH.", main.StatusMessage);
    }

    [Fact]
    public void TheSampleDataFactoryListsTheSampleFixture()
    {
        using var sandbox = new Sandbox();
        var main = MainViewModel.CreateSampleData(sandbox.OpenAppearance());

        Assert.Equal("Environment Manager — sample fixture", main.WindowTitle);
        Assert.Equal("Sample data fixture. Not live Windows state.", main.DataModeBanner);
        Assert.Equal(
            ["OPENAI_API_KEY", "ANTHROPIC_API_KEY", "GITHUB_TOKEN", "EDITOR", "PROJECTS_HOME"],
            main.MyVariables.VisibleRows.Select(row => row.Name));
        Assert.Equal(7, main.AllVariables.VisibleRows.Count);
        // The first favourite's value is shown as the mask string, not its stored text.
        Assert.Equal("••••••••", main.MyVariables.VisibleRows[0].DisplayValue);
        Assert.Equal(5, main.PathEditor.Entries.Count);
        Assert.True(main.PathEditor.HasDuplicates);
        // Adding PATH folders is disabled over the sample fixture.
        Assert.False(main.PathEditor.AddFolderCommand.CanExecute(null));
    }

    [Fact]
    public void LeavingASectionWithAnUnsavedPanelAsksFirst()
    {
        using var sandbox = new Sandbox();
        var main = sandbox.Standard();
        main.MyVariables.OpenAddVariableCommand.Execute(null);
        main.MyVariables.EntryPanel.Name = "DRAFT";
        // With Answer false the discard prompt is declined, so navigation is cancelled and the
        // draft stays; ConfirmClose also returns false while it is unsaved.
        sandbox.Interaction.Answer = false;

        main.NavigateAllVariablesCommand.Execute(null);

        Assert.Equal(["discard"], sandbox.Interaction.Prompts);
        Assert.True(main.IsMyVariables);
        Assert.False(main.ConfirmClose());
        Assert.Equal("DRAFT", main.MyVariables.EntryPanel.Name);

        // With Answer true the same navigation goes ahead and the panel closes, dropping the
        // draft.
        sandbox.Interaction.Answer = true;
        main.NavigateAllVariablesCommand.Execute(null);

        Assert.True(main.IsAllVariables);
        Assert.False(main.MyVariables.EntryPanel.IsOpen);
    }

    [Fact]
    public void ChangingTabWithAnUnsavedPanelKeepsTheTabWhenDeclined()
    {
        using var sandbox = new Sandbox();
        var all = sandbox.Standard().AllVariables;
        all.OpenAddVariableCommand.Execute(null);
        all.EntryPanel.Value = "draft";
        sandbox.Interaction.Answer = false;

        // Declining keeps ActiveTab on User, the tab the Standard window opens on, and leaves the
        // panel open.
        all.IsSystemTab = true;

        Assert.Equal(VariableScope.User, all.ActiveTab);
        Assert.True(all.EntryPanel.IsOpen);
    }

    [Fact]
    public void ChoosingDarkSavesAndAppliesItAndTheNextSessionOpensDark()
    {
        using var sandbox = new Sandbox();
        var main = sandbox.Standard();
        Assert.True(main.Settings.IsLight);

        main.Settings.IsDark = true;

        // Applied logs each theme applied: Light when the session opened during Standard
        // composition, then Dark from the setting.
        Assert.Equal([ThemeKind.Light, ThemeKind.Dark], sandbox.Theme.Applied);
        Assert.Contains("\"theme\": \"Dark\"", File.ReadAllText(Path.Combine(sandbox.Folder, "appearance.json")));

        // A new session over the same folder reads the saved Dark and applies it, so the last
        // recorded theme is Dark.
        var next = sandbox.OpenAppearance();
        Assert.Equal(ThemeKind.Dark, next.Theme);
        Assert.Equal(ThemeKind.Dark, sandbox.Theme.Applied[^1]);
    }

    [Fact]
    public void AnUnreadableAppearanceFileOpensLight()
    {
        using var sandbox = new Sandbox();
        // Malformed JSON must not throw; opening falls back to Light.
        File.WriteAllText(Path.Combine(sandbox.Folder, "appearance.json"), "{ not json");

        Assert.Equal(ThemeKind.Light, sandbox.OpenAppearance().Theme);
    }
}
