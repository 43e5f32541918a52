/*
 * Checks the AllVariables and MyVariables lists against values written to the Sandbox keys:
 * per-tab listing, case-insensitive search over names and values, empty-state text, favourites,
 * masking and reveal, and where the administrator editor command is offered. Each test seeds the
 * keys before composing a window, since the lists read the source when built; when metadata
 * changes after composition, the test refreshes the source and reloads the list itself.
 */
using EnvironmentManager.Core.Models;
using Microsoft.Win32;

namespace EnvironmentManager.Tests;

public sealed class VariableListTests
{
    [Fact]
    public void AllVariablesListsEachTabsRegistryValuesWithSearchAndUnsupportedKinds()
    {
        using var sandbox = new Sandbox();
        sandbox.Set(VariableScope.User, "EDITOR", "code");
        sandbox.Set(VariableScope.User, "PROJECTS_HOME", @"C:\Projects");
        // A DWord is not shown as text; its row reports the value kind instead.
        sandbox.Set(VariableScope.User, "RETRIES", 3, RegistryValueKind.DWord);
        sandbox.Set(VariableScope.System, "OS", "Windows_NT");
        var all = sandbox.Standard().AllVariables;

        Assert.Equal(["EDITOR", "PROJECTS_HOME", "RETRIES"], all.VisibleRows.Select(row => row.Name));
        Assert.Equal("(unsupported: DWord)", all.VisibleRows.Single(row => row.Name == "RETRIES").DisplayValue);

        // Lower-case 'projects' matches PROJECTS_HOME, so search ignores case.
        all.SearchText = "projects";
        Assert.Equal(["PROJECTS_HOME"], all.VisibleRows.Select(row => row.Name));
        // windows_nt matches only the System value OS, so the User tab shows nothing and the
        // search empty text.
        all.SearchText = "windows_nt";
        Assert.False(all.HasVisibleRows);
        Assert.Equal("No variables match this search.", all.EmptyStateText);

        all.IsSystemTab = true;
        Assert.Equal(["OS"], all.VisibleRows.Select(row => row.Name));
        // Clearing the search keeps the System tab active.
        all.ClearSearchCommand.Execute(null);
        Assert.Equal(VariableScope.System, all.ActiveTab);
        Assert.Equal(["OS"], all.VisibleRows.Select(row => row.Name));
    }

    [Fact]
    public void MyVariablesListsOnlyFavouritesWithSearch()
    {
        using var sandbox = new Sandbox();
        sandbox.Set(VariableScope.User, "EDITOR", "code");
        sandbox.Set(VariableScope.User, "GITHUB_TOKEN", "ghp_secret");
        sandbox.Set(VariableScope.User, "TEMP", "/tmp");
        var main = sandbox.Standard();
        // Favourites set directly on the store after composition show only once the source
        // refreshes and the list reloads.
        sandbox.Metadata.SetFavourite(new VariableKey(VariableScope.User, "EDITOR"), true);
        sandbox.Metadata.SetFavourite(new VariableKey(VariableScope.User, "GITHUB_TOKEN"), true);
        main.Source.Refresh();
        main.MyVariables.ReloadFromSource();

        var mine = main.MyVariables;
        Assert.Equal(["EDITOR", "GITHUB_TOKEN"], mine.VisibleRows.Select(row => row.Name));
        // GITHUB_TOKEN shows masked though no override was set on it.
        Assert.Equal("••••••••", mine.VisibleRows[1].DisplayValue);

        mine.SearchText = "code";
        Assert.Equal(["EDITOR"], mine.VisibleRows.Select(row => row.Name));
        // TEMP exists but is not a favourite, so the favourites empty text shows.
        mine.SearchText = "temp";
        Assert.Equal("No favourites match this search.", mine.EmptyStateText);
    }

    [Fact]
    public void StarringARowMovesItIntoAndOutOfMyVariables()
    {
        using var sandbox = new Sandbox();
        sandbox.Set(VariableScope.User, "EDITOR", "code");
        var main = sandbox.Standard();
        Assert.Empty(main.MyVariables.VisibleRows);

        var row = main.AllVariables.VisibleRows.Single();
        // Starring the AllVariables row updates MyVariables, and un-starring the MyVariables row
        // updates the AllVariables row.
        row.ToggleFavouriteCommand.Execute(null);

        Assert.Equal("Favourited EDITOR.", main.StatusMessage);
        var mine = Assert.Single(main.MyVariables.VisibleRows);
        Assert.Equal("★", mine.FavouriteGlyph);
        Assert.True(main.AllVariables.VisibleRows.Single().IsFavourite);

        mine.ToggleFavouriteCommand.Execute(null);

        Assert.Empty(main.MyVariables.VisibleRows);
        Assert.False(main.AllVariables.VisibleRows.Single().IsFavourite);
        // The un-star is persisted to ui-metadata.json in the temp folder.
        Assert.Contains("\"isFavourite\": false", File.ReadAllText(Path.Combine(sandbox.Folder, "ui-metadata.json")));
    }

    [Fact]
    public void MaskOverrideAndRevealChangeWhatARowShows()
    {
        using var sandbox = new Sandbox();
        sandbox.Set(VariableScope.User, "DB_URL", "postgres://me@db");
        var main = sandbox.Standard();
        var row = main.AllVariables.VisibleRows.Single();
        Assert.Equal("postgres://me@db", row.DisplayValue);
        // Reveal is disabled while the value is not masked.
        Assert.False(row.ToggleRevealCommand.CanExecute(null));

        row.ToggleMaskOverrideCommand.Execute(null);
        Assert.Equal("••••••••", row.DisplayValue);
        Assert.Equal("Masking on for DB_URL.", main.StatusMessage);

        row.ToggleRevealCommand.Execute(null);
        Assert.Equal("postgres://me@db", row.DisplayValue);
        Assert.Equal("Hide", row.RevealLabel);

        // The override is durable: a new window masks the row too.
        var again = sandbox.Standard().AllVariables.VisibleRows.Single();
        Assert.True(again.IsMasked);

        // Leaving the section hides revealed values again.
        main.NavigatePathEditorCommand.Execute(null);
        Assert.Equal("••••••••", row.DisplayValue);
    }

    [Fact]
    public void OpenAdministratorEditorIsOfferedOnlyWhereTheStageAllowsIt()
    {
        using var sandbox = new Sandbox();
        var main = sandbox.Standard();
        Assert.True(main.AllVariables.OpenAdministratorEditorCommand.CanExecute(null));

        main.AllVariables.OpenAdministratorEditorCommand.Execute(null);
        // Standard is composed without an admin launcher, so the command runs but only reports
        // that launching is not configured.
        Assert.Equal("Administrator editor launch is not configured.", main.StatusMessage);

        // The admin editor stage disables the command.
        Assert.False(sandbox.AdminEditor().AllVariables.OpenAdministratorEditorCommand.CanExecute(null));
    }
}
