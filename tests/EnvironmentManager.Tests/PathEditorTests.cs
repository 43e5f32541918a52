using EnvironmentManager.Core.Models;
using Microsoft.Win32;

namespace EnvironmentManager.Tests;

public sealed class PathEditorTests
{
    /// <summary>
    /// The caller owns the returned sandbox and disposes it.
    /// </summary>
    private static Sandbox WithUserPath(string raw)
    {
        var sandbox = new Sandbox();
        sandbox.Set(VariableScope.User, "Path", raw, RegistryValueKind.ExpandString);
        return sandbox;
    }

    private static string[] Folders(EnvironmentManager.Core.ViewModels.PathEditorViewModel path) =>
        path.Entries.Select(entry => entry.Folder).ToArray();

    [Fact]
    public void EditingFoldersAndSavingWritesThePathBack()
    {
        using var sandbox = WithUserPath(@"C:\A;%USERPROFILE%\bin;C:\A");
        var main = sandbox.Standard();
        main.NavigatePathEditorCommand.Execute(null);
        var path = main.PathEditor;

        Assert.Equal([@"C:\A", @"%USERPROFILE%\bin", @"C:\A"], Folders(path));
        // Entries are numbered from 1: the two C:\A folders are entries 1 and 3.
        Assert.Equal("Duplicate entry found. Entry 3 matches entry 1. Remove it if it is not needed.", path.DuplicateWarning);

        path.AddFolderCommand.Execute(null);
        // The new empty folder becomes entry 4 and is selected, so setting SelectedFolderText
        // fills it.
        Assert.Equal(4, path.SelectedEntry!.Index);
        path.SelectedFolderText = @"C:\Tools";
        // Both C:\A entries are selected, and one remove takes them both.
        path.SyncSelectionFromList([path.Entries[0], path.Entries[2]], path.Entries[0]);
        path.RemoveEntryCommand.Execute(null);

        Assert.Equal([@"%USERPROFILE%\bin", @"C:\Tools"], Folders(path));
        Assert.False(path.HasDuplicates);
        Assert.True(path.IsDirty);

        path.ShowRawModeCommand.Execute(null);
        Assert.Equal(@"%USERPROFILE%\bin;C:\Tools", path.RawText);
        path.RawText = @"%USERPROFILE%\bin;C:\Tools;;C:\Last";
        // The empty segment between ";;" becomes an empty entry, and the save writes it back
        // unchanged.
        Assert.Equal([@"%USERPROFILE%\bin", @"C:\Tools", "", @"C:\Last"], Folders(path));

        path.SavePathCommand.Execute(null);

        Assert.Equal(@"%USERPROFILE%\bin;C:\Tools;;C:\Last", sandbox.Read(VariableScope.User, "Path"));
        using (var key = sandbox.OpenUser(writable: false))
        {
            // Saving over an ExpandString PATH keeps that kind.
            Assert.Equal(RegistryValueKind.ExpandString, key.GetValueKind("Path"));
        }

        Assert.False(path.IsDirty);
        Assert.StartsWith("Saved user PATH.", main.StatusMessage);
        Assert.Equal("Save PATH", main.UndoDescription);

        // Undo of a save puts the previous text back in the editor of the PATH it saved, unsaved.
        path.SelectSystemPathCommand.Execute(null);
        // Undo switches the editor back to the user PATH even though the system PATH is shown.
        main.UndoCommand.Execute(null);
        Assert.True(path.IsUserPath);
        Assert.Equal(@"C:\A;%USERPROFILE%\bin;C:\A", path.RawText);
        Assert.True(path.IsDirty);

        // An undo of a variable keeps unsaved PATH edits.
        main.AllVariables.OpenAddVariableCommand.Execute(null);
        main.AllVariables.EntryPanel.Name = "EDITOR";
        main.AllVariables.EntryPanel.Value = "code";
        main.AllVariables.EntryPanel.SaveCommand.Execute(null);
        main.UndoCommand.Execute(null);
        Assert.Null(sandbox.Read(VariableScope.User, "EDITOR"));
        Assert.Equal(@"C:\A;%USERPROFILE%\bin;C:\A", path.RawText);
        Assert.True(path.IsDirty);
    }

    [Fact]
    public void MovesByButtonAndDragAreSessionUndoable()
    {
        using var sandbox = WithUserPath(@"C:\A;C:\B;C:\C");
        var main = sandbox.Standard();
        var path = main.PathEditor;

        path.SelectedEntry = path.Entries[2];
        path.MoveUpCommand.Execute(null);
        Assert.Equal([@"C:\A", @"C:\C", @"C:\B"], Folders(path));
        // A button move is one undo step.
        Assert.Equal("PATH move", main.UndoDescription);

        Assert.True(path.BeginPathDrag(path.Entries[0]));
        // Undo is unavailable while a drag is in progress.
        Assert.False(main.UndoCommand.CanExecute(null));
        // Insert index 2 is the last position, so the first entry moves to the end.
        path.UpdatePathDragInsert(2);
        Assert.True(path.CommitPathDrag());
        Assert.Equal([@"C:\C", @"C:\B", @"C:\A"], Folders(path));
        // Indexes are renumbered 1 to 3 after the drop.
        Assert.Equal([1, 2, 3], path.Entries.Select(entry => entry.Index));

        main.UndoCommand.Execute(null);
        Assert.Equal([@"C:\A", @"C:\C", @"C:\B"], Folders(path));
        main.UndoCommand.Execute(null);
        Assert.Equal(@"C:\A;C:\B;C:\C", path.RawText);
        // Undoing both moves returns to the loaded text, which counts as unchanged.
        Assert.False(path.IsDirty);

        main.RedoCommand.Execute(null);
        main.RedoCommand.Execute(null);
        Assert.Equal(@"C:\C;C:\B;C:\A", path.RawText);

        // A drag that ends where it began moves nothing.
        Assert.True(path.BeginPathDrag(path.Entries[1]));
        path.UpdatePathDragInsert(1);
        // A drop on its own place adds no undo step.
        Assert.False(path.CommitPathDrag());
        path.SelectedEntry = path.Entries[2];
        path.MoveDownCommand.Execute(null);
        Assert.Equal(@"C:\C;C:\B;C:\A", path.RawText);
        // The last entry cannot move down: the command is disabled and the text stays the same.
        Assert.False(path.MoveDownCommand.CanExecute(null));
    }

    [Fact]
    public void AChangeUnderneathIsAConflictOnSaveThenDiscardAndRefresh()
    {
        using var sandbox = WithUserPath(@"C:\A;C:\B");
        var main = sandbox.Standard();
        var path = main.PathEditor;
        path.AddFolderCommand.Execute(null);
        path.SelectedFolderText = @"C:\New";
        // The registry changes under the unsaved edit, so the save meets a conflict.
        sandbox.Set(VariableScope.User, "Path", @"C:\Outside", RegistryValueKind.ExpandString);
        sandbox.Interaction.Answer = false;

        path.SavePathCommand.Execute(null);

        Assert.Equal("'Path' changed externally since this screen loaded. Reload before continuing.", main.StatusMessage);
        Assert.Equal(["reload"], sandbox.Interaction.Prompts);
        Assert.Equal(@"C:\Outside", sandbox.Read(VariableScope.User, "Path"));

        path.DiscardChangesCommand.Execute(null);
        // Discard goes back to the text loaded with the editor, not to the external value; Refresh
        // reads that.
        Assert.Equal(@"C:\A;C:\B", path.RawText);
        Assert.Equal("Discarded unsaved PATH changes.", main.StatusMessage);

        path.RefreshCommand.Execute(null);
        Assert.Equal([@"C:\Outside"], Folders(path));
        Assert.Equal("PATH refreshed.", main.StatusMessage);
    }

    [Fact]
    public void ARemovedPathIsReportedAsMissingAndAnAbsentOneIsCreated()
    {
        using var sandbox = WithUserPath(@"C:\A");
        var path = sandbox.Standard().PathEditor;
        path.AddFolderCommand.Execute(null);
        using (var key = sandbox.OpenUser())
        {
            // PATH is deleted under an editor whose baseline says it exists.
            key.DeleteValue("Path", throwOnMissingValue: true);
        }

        path.SavePathCommand.Execute(null);
        // The save does not recreate a PATH that vanished under it.
        Assert.Null(sandbox.Read(VariableScope.User, "Path"));

        // The reload offer was taken: the editor now holds the absent PATH and can create it.
        Assert.Equal(["reload"], sandbox.Interaction.Prompts);
        Assert.Empty(path.Entries);
        path.RawText = @"C:\Fresh";
        path.SavePathCommand.Execute(null);
        Assert.Equal(@"C:\Fresh", sandbox.Read(VariableScope.User, "Path"));
    }

    [Fact]
    public void DeleteKeyRemovesFoldersFromTheListOrAFullySelectedFolderOnly()
    {
        using var sandbox = WithUserPath(@"C:\A;C:\B;C:\C");
        var path = sandbox.Standard().PathEditor;

        path.SelectedEntry = path.Entries[1];
        Assert.False(path.TryHandleDeleteKey(new PathDeleteKeyContext(PathDeleteFocusTarget.FolderEditor, false)));
        // Delete is declined in the folder box without a full selection and in the raw editor.
        Assert.False(path.TryHandleDeleteKey(new PathDeleteKeyContext(PathDeleteFocusTarget.RawEditor, true)));
        Assert.Equal(3, path.Entries.Count);

        Assert.True(path.TryHandleDeleteKey(new PathDeleteKeyContext(PathDeleteFocusTarget.FolderEditor, true)));
        Assert.Equal(@"C:\A;C:\C", path.RawText);
        // After C:\B was removed, C:\C is selected, so Delete from the list removes it.
        Assert.True(path.TryHandleDeleteKey(new PathDeleteKeyContext(PathDeleteFocusTarget.FolderList, false)));
        Assert.Equal(@"C:\A", path.RawText);
    }

    [Fact]
    public void SystemPathIsReadOnlyOutsideTheAdministratorEditor()
    {
        using var sandbox = WithUserPath(@"C:\A");
        sandbox.Set(VariableScope.System, "Path", @"C:\Windows", RegistryValueKind.ExpandString);
        var path = sandbox.Standard().PathEditor;

        path.SelectSystemPathCommand.Execute(null);

        Assert.Equal([@"C:\Windows"], Folders(path));
        Assert.True(path.IsRawTextReadOnly);
        Assert.False(path.AddFolderCommand.CanExecute(null));
        // Text set on a read-only PATH is ignored.
        path.RawText = @"C:\Other";
        Assert.Equal(@"C:\Windows", path.RawText);
    }
}
