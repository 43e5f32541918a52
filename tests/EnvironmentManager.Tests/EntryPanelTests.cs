using EnvironmentManager.Core.Models;
using EnvironmentManager.Core.Mutations;
using EnvironmentManager.Core.ViewModels;
using Microsoft.Win32;

namespace EnvironmentManager.Tests;

/// <summary>
/// Each test opens its own Sandbox under using, so registry and metadata writes stay inside that
/// test.
/// </summary>
public sealed class EntryPanelTests
{
    [Fact]
    public void AddingAUserVariableWritesTheRegistryAndPinsIt()
    {
        using var sandbox = new Sandbox();
        var main = sandbox.Standard();

        main.MyVariables.OpenAddVariableCommand.Execute(null);
        var panel = main.MyVariables.EntryPanel;
        Assert.Equal("Add variable", panel.Title);
        panel.Name = "EDITOR";
        panel.Value = "code";
        panel.SaveCommand.Execute(null);

        Assert.Equal("code", sandbox.Read(VariableScope.User, "EDITOR"));
        Assert.False(panel.IsOpen);
        Assert.StartsWith("Saved user variable 'EDITOR'.", main.StatusMessage);
        // Added from My variables, the new variable is shown there at once as well as in All
        // variables.
        Assert.Equal(["EDITOR"], main.MyVariables.VisibleRows.Select(row => row.Name));
        Assert.Equal(["EDITOR"], main.AllVariables.VisibleRows.Select(row => row.Name));
    }

    /// <summary>
    /// 'editor' clashes with the existing EDITOR despite the case, and the message quotes the name
    /// as typed; 'Path' is refused whatever its case.
    /// </summary>
    [Theory]
    [InlineData("", "x", "Variable name is required.")]
    [InlineData("MY-VAR", "x", "Variable name may only contain letters, digits and underscores.")]
    [InlineData("editor", "x", "A user variable named 'editor' already exists.")]
    [InlineData("Path", "x", "PATH cannot be edited here. Use the PATH editor.")]
    public void AddingRefusesNamesItsRulesReject(string name, string value, string message)
    {
        using var sandbox = new Sandbox();
        sandbox.Set(VariableScope.User, "EDITOR", "code");
        var all = sandbox.Standard().AllVariables;

        all.OpenAddVariableCommand.Execute(null);
        all.EntryPanel.Name = name;
        all.EntryPanel.Value = value;
        all.EntryPanel.SaveCommand.Execute(null);

        Assert.Equal(message, all.EntryPanel.ValidationMessage);
        // A refused save writes nothing and keeps the panel open with the input kept.
        Assert.True(all.EntryPanel.IsOpen);
        Assert.Equal("code", sandbox.Read(VariableScope.User, "EDITOR"));
        Assert.Single(all.VisibleRows);
    }

    [Fact]
    public void AValueWithOuterWhitespaceIsWarnedAboutAndSavedExactly()
    {
        using var sandbox = new Sandbox();
        var all = sandbox.Standard().AllVariables;

        all.OpenAddVariableCommand.Execute(null);
        all.EntryPanel.Name = "PADDED";
        all.EntryPanel.Value = " spaced ";
        // The warning appears as soon as the value is set, before any save, and the value is never
        // trimmed.
        Assert.Equal("Value has leading or trailing whitespace. It will be saved exactly as entered.", all.EntryPanel.WarningMessage);

        all.EntryPanel.SaveCommand.Execute(null);
        Assert.Equal(" spaced ", sandbox.Read(VariableScope.User, "PADDED"));
    }

    [Fact]
    public void AddingAnApiTokenPastesItMaskedAndStoresTheMaskingOverride()
    {
        using var sandbox = new Sandbox();
        var main = sandbox.Standard();
        // The clipboard holds the token before Paste runs; the panel reads it only on Paste.
        sandbox.Clipboard.PasteText = "tok-123456";

        main.AllVariables.OpenAddApiTokenCommand.Execute(null);
        var panel = main.AllVariables.EntryPanel;
        panel.Name = "SERVICE_CREDENTIAL";
        panel.PasteCommand.Execute(null);
        Assert.Equal("tok-123456", panel.Value);
        // The panel masks one bullet per character: ten bullets for the ten characters of
        // "tok-123456".
        Assert.Equal("••••••••••", panel.DisplayValue);
        panel.ToggleTokenRevealCommand.Execute(null);
        Assert.Equal("tok-123456", panel.DisplayValue);
        panel.SaveCommand.Execute(null);

        Assert.Equal("tok-123456", sandbox.Read(VariableScope.User, "SERVICE_CREDENTIAL"));
        // The masking choice is kept in the UI metadata, separate from the registry value.
        Assert.True(sandbox.Metadata.GetMaskingOverride(new VariableKey(VariableScope.User, "SERVICE_CREDENTIAL")));
        var row = main.MyVariables.VisibleRows.Single();
        Assert.True(row.IsMasked);
        // A masked row shows a fixed eight bullets, whatever the value's length.
        Assert.Equal("••••••••", row.DisplayValue);
    }

    [Fact]
    public void APasteThatFailsIsReportedAndLeavesTheValue()
    {
        using var sandbox = new Sandbox();
        var main = sandbox.Standard();
        main.AllVariables.OpenAddApiTokenCommand.Execute(null);
        // Armed after the panel opens, so only the paste read fails.
        sandbox.Clipboard.FailNextRead = true;

        main.AllVariables.EntryPanel.PasteCommand.Execute(null);

        Assert.Equal("Clipboard is locked by another application.", main.StatusMessage);
        Assert.Equal(string.Empty, main.AllVariables.EntryPanel.Value);
    }

    [Fact]
    public void EditingSavesTheNewValue()
    {
        using var sandbox = new Sandbox();
        // Stored as ExpandString, and the update must keep that kind.
        sandbox.Set(VariableScope.User, "EDITOR", "code", RegistryValueKind.ExpandString);
        var all = sandbox.Standard().AllVariables;

        all.SelectedRow = all.VisibleRows.Single();
        Assert.Equal(EntryPanelKind.EditVariable, all.EntryPanel.Kind);
        all.EntryPanel.Value = "vim";
        all.EntryPanel.SaveCommand.Execute(null);

        Assert.Equal("vim", sandbox.Read(VariableScope.User, "EDITOR"));
        using var key = sandbox.OpenUser(writable: false);
        Assert.Equal(RegistryValueKind.ExpandString, key.GetValueKind("EDITOR"));
        Assert.Equal("vim", all.VisibleRows.Single().DisplayValue);
    }

    [Fact]
    public void AChangeUnderneathAnEditIsAConflictThatOffersAReload()
    {
        using var sandbox = new Sandbox();
        sandbox.Set(VariableScope.User, "EDITOR", "code");
        var all = sandbox.Standard().AllVariables;
        all.SelectedRow = all.VisibleRows.Single();
        all.EntryPanel.Value = "vim";
        // The registry changes after the panel took its baseline, so the save must detect a
        // conflict.
        sandbox.Set(VariableScope.User, "EDITOR", "nano");
        // The first reload offer is declined; the second, after the answer is flipped, is taken.
        sandbox.Interaction.Answer = false;

        all.EntryPanel.SaveCommand.Execute(null);

        Assert.Equal("'EDITOR' changed externally since this screen loaded. Reload before continuing.", all.EntryPanel.ValidationMessage);
        Assert.Equal(["reload"], sandbox.Interaction.Prompts);
        Assert.Equal("nano", sandbox.Read(VariableScope.User, "EDITOR"));
        Assert.True(all.EntryPanel.IsOpen);

        sandbox.Interaction.Answer = true;
        all.EntryPanel.SaveCommand.Execute(null);

        Assert.False(all.EntryPanel.IsOpen);
        // Taking the reload closes the panel and shows the external value; the unsaved "vim" is
        // dropped.
        Assert.Equal("nano", all.VisibleRows.Single().DisplayValue);
    }

    [Fact]
    public void DeletingOneVariableAndThenSeveral()
    {
        using var sandbox = new Sandbox();
        foreach (var name in new[] { "A_ONE", "B_TWO", "C_THREE" })
        {
            sandbox.Set(VariableScope.User, name, "v");
        }

        var all = sandbox.Standard().AllVariables;
        all.SelectedRow = all.VisibleRows[0];
        all.EntryPanel.DeleteCommand.Execute(null);

        // A single delete prompt names the variable; a multiple delete prompt gives the count.
        Assert.Equal(["delete A_ONE"], sandbox.Interaction.Prompts);
        Assert.Null(sandbox.Read(VariableScope.User, "A_ONE"));
        Assert.Equal(["B_TWO", "C_THREE"], all.VisibleRows.Select(row => row.Name));

        all.SetSelectedRows(all.VisibleRows.ToList());
        all.DeleteSelectedCommand.Execute(null);

        Assert.Equal("delete 2", sandbox.Interaction.Prompts[^1]);
        Assert.Empty(all.VisibleRows);
        using var key = sandbox.OpenUser(writable: false);
        Assert.Empty(key.GetValueNames());
    }

    [Fact]
    public void ADeclinedDeleteKeepsTheVariable()
    {
        using var sandbox = new Sandbox();
        sandbox.Set(VariableScope.User, "KEEP", "v");
        var all = sandbox.Standard().AllVariables;
        // The answer is set before the command, so the confirmation is declined.
        sandbox.Interaction.Answer = false;

        all.SetSelectedRows(all.VisibleRows.ToList());
        all.DeleteSelectedCommand.Execute(null);

        Assert.Equal("v", sandbox.Read(VariableScope.User, "KEEP"));
    }

    [Fact]
    public void UndoAndRedoOfCreateUpdateAndDeleteReachTheRegistry()
    {
        using var sandbox = new Sandbox();
        var main = sandbox.Standard();
        var all = main.AllVariables;

        all.OpenAddVariableCommand.Execute(null);
        all.EntryPanel.Name = "EDITOR";
        all.EntryPanel.Value = "code";
        all.EntryPanel.SaveCommand.Execute(null);
        // Each change adds one undo step that names its kind and variable.
        Assert.Equal("Create 'EDITOR'", main.UndoDescription);

        main.UndoCommand.Execute(null);
        Assert.Null(sandbox.Read(VariableScope.User, "EDITOR"));
        Assert.Empty(all.VisibleRows);
        Assert.Equal("Create 'EDITOR'", main.RedoDescription);
        main.RedoCommand.Execute(null);
        Assert.Equal("code", sandbox.Read(VariableScope.User, "EDITOR"));

        all.SelectedRow = all.VisibleRows.Single();
        all.EntryPanel.Value = "vim";
        all.EntryPanel.SaveCommand.Execute(null);
        main.UndoCommand.Execute(null);
        Assert.Equal("code", sandbox.Read(VariableScope.User, "EDITOR"));
        main.RedoCommand.Execute(null);
        Assert.Equal("vim", sandbox.Read(VariableScope.User, "EDITOR"));

        all.SelectedRow = all.VisibleRows.Single();
        all.EntryPanel.DeleteCommand.Execute(null);
        Assert.Equal("Delete 'EDITOR'", main.UndoDescription);
        main.UndoCommand.Execute(null);
        Assert.Equal("vim", sandbox.Read(VariableScope.User, "EDITOR"));
        Assert.Equal(["EDITOR"], main.MyVariables.VisibleRows.Select(row => row.Name));
        main.RedoCommand.Execute(null);
        Assert.Null(sandbox.Read(VariableScope.User, "EDITOR"));
        Assert.Empty(all.VisibleRows);
    }

    [Fact]
    public void AnUndoThatNoLongerMatchesTheRegistryIsRefusedAndKept()
    {
        using var sandbox = new Sandbox();
        sandbox.Set(VariableScope.User, "EDITOR", "code");
        var main = sandbox.Standard();
        var all = main.AllVariables;
        all.SelectedRow = all.VisibleRows.Single();
        all.EntryPanel.DeleteCommand.Execute(null);
        // EDITOR is recreated after the delete, so undoing the delete would overwrite a value it
        // never saw.
        sandbox.Set(VariableScope.User, "EDITOR", "recreated elsewhere");

        main.UndoCommand.Execute(null);

        Assert.Equal("'EDITOR' was created externally since this screen loaded. Reload before continuing.", main.StatusMessage);
        // The refused step stays on the stack, so it can be tried again after a reload.
        Assert.True(main.Undo.CanUndo);
        Assert.Equal("recreated elsewhere", sandbox.Read(VariableScope.User, "EDITOR"));
    }

    [Fact]
    public void AReadOnlyStageOffersNoSave()
    {
        using var sandbox = new Sandbox();
        // Built directly with read-only capabilities and a mutator that never writes, independent
        // of the sandbox registry.
        var panel = new EntryPanelViewModel(
            StageCapabilities.ReadOnly,
            new EnvironmentManager.Core.Data.SampleEnvironmentVariableSource(),
            DisabledUserEnvironmentMutator.Instance,
            sandbox.Clipboard,
            sandbox.Interaction,
            new EnvironmentManager.Core.Metadata.MemoryUiMetadataStore(),
            EnvironmentManager.Core.Undo.NullUndoService.Instance,
            () => { },
            _ => { });

        panel.OpenAddVariable();

        Assert.False(panel.SaveCommand.CanExecute(null));
        Assert.True(panel.ShowUnavailableReason);
        Assert.Equal(StageCapabilities.ReadOnly.UnavailableReason, panel.UnavailableReason);
    }
}
