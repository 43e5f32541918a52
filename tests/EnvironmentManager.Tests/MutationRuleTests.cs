using EnvironmentManager.Core.Metadata;
using EnvironmentManager.Core.Models;
using EnvironmentManager.Core.Mutations;
using Microsoft.Win32;

namespace EnvironmentManager.Tests;

public sealed class MutationRuleTests
{
    [Fact]
    public void PathMutatorsRefuseTheOtherScopeAMissingKeyAndAnOverlongPath()
    {
        using var sandbox = new Sandbox();
        var notifier = new RecordingEnvironmentChangeNotifier();
        var user = new RegistryUserPathMutator(() => sandbox.OpenUser(), notifier);
        var system = new RegistrySystemPathMutator(() => sandbox.OpenSystem(), notifier);
        // An absent baseline: no PATH, empty text and no value kind.
        var absentUser = new PathMutationBaseline(false, string.Empty, null, VariableScope.User);
        var absentSystem = new PathMutationBaseline(false, string.Empty, null, VariableScope.System);

        // A baseline of the other scope is refused before anything is written.
        Assert.Equal(MutationFailureKind.Rejected, user.Set(absentSystem, "x").Failure);
        Assert.Equal(MutationFailureKind.Rejected, system.Set(absentUser, "x").Failure);
        // A key that cannot be opened and a key opened without write access are both reported as
        // AccessDenied.
        Assert.Equal(MutationFailureKind.AccessDenied, new RegistryUserPathMutator(() => null, notifier).Set(absentUser, "x").Failure);
        Assert.Equal(MutationFailureKind.AccessDenied, new RegistryUserPathMutator(() => sandbox.OpenUser(writable: false), notifier).Set(absentUser, "x").Failure);

        // One character over the limit fails validation: nothing is written and no change is
        // announced.
        var tooLong = user.Set(absentUser, new string('a', VariableValidation.MaxValueLength + 1));
        Assert.Equal(MutationFailureKind.Validation, tooLong.Failure);
        Assert.Null(sandbox.Read(VariableScope.User, "Path"));
        Assert.Equal(0, notifier.CallCount);

        var saved = system.Set(absentSystem, @"C:\Windows");
        Assert.True(saved.PersistenceSucceeded);
        Assert.Equal("Saved system PATH. Restart open apps or terminals if they still show the old value.", saved.Message);
        // A PATH created from absent is stored as ExpandString.
        Assert.Equal(EnvironmentValueKind.ExpandString, saved.ReadBackKind);
        // Exactly one change notification per successful save.
        Assert.Equal(1, notifier.CallCount);

        // The baseline still says absent, but the previous save created PATH, so this is a
        // conflict.
        var stale = system.Set(absentSystem, @"C:\Other");
        Assert.Equal(MutationFailureKind.Conflict, stale.Failure);
    }

    [Fact]
    public void APlainStringPathKeepsItsKindAndAFailedNotificationIsReportedNotFailed()
    {
        using var sandbox = new Sandbox();
        sandbox.Set(VariableScope.User, "PATH", @"C:\A");
        // The next notification fails with this text, which the save message then carries.
        var notifier = new RecordingEnvironmentChangeNotifier { NextResult = false, NextError = "Not notified." };
        var user = new RegistryUserPathMutator(() => sandbox.OpenUser(), notifier);

        var result = user.Set(new PathMutationBaseline(true, @"C:\A", EnvironmentValueKind.String), @"C:\A;C:\B");

        // A failed notification leaves the save itself reported as succeeded.
        Assert.True(result.PersistenceSucceeded);
        Assert.False(result.NotificationSucceeded);
        Assert.Equal("Saved user PATH. Not notified.", result.Message);
        using var key = sandbox.OpenUser(writable: false);
        // The existing value name "PATH" is kept and no second value is added; registry value
        // names match regardless of case, so "Path" finds it.
        Assert.Equal(["PATH"], key.GetValueNames());
        // The plain String kind of the existing value survives the save.
        Assert.Equal(RegistryValueKind.String, key.GetValueKind("Path"));
    }

    [Fact]
    public void VariableMutatorsMapConflictsMissingTargetsAndDeniedWrites()
    {
        using var sandbox = new Sandbox();
        var metadata = new MemoryUiMetadataStore();
        var notifier = new RecordingEnvironmentChangeNotifier();
        var user = new RegistryUserEnvironmentMutator(() => sandbox.OpenUser(), notifier, metadata);
        var system = new RegistrySystemEnvironmentMutator(() => sandbox.OpenSystem(), notifier, metadata);
        var routed = new ScopeRoutingEnvironmentMutator(user, system);

        Assert.True(routed.Create(VariableScope.System, "JAVA_HOME", @"C:\Java", addToFavourites: true).PersistenceSucceeded);
        Assert.True(metadata.IsFavourite(new VariableKey(VariableScope.System, "JAVA_HOME")));
        Assert.Equal(MutationFailureKind.Rejected, user.Create(VariableScope.System, "X", "v", false).Failure);
        // "java_home" clashes with the JAVA_HOME created above regardless of case, so it fails
        // validation.
        Assert.Equal(MutationFailureKind.Validation, routed.Create(VariableScope.System, "java_home", "v", false).Failure);

        var gone = new VariableMutationBaseline("GONE", VariableScope.User, true, "v", EnvironmentValueKind.String);
        // The baseline says GONE exists, but the registry has no such value.
        Assert.Equal(MutationFailureKind.TargetMissing, routed.Delete(gone).Failure);
        // PATH is refused by the variable mutators; only the PATH mutators write it.
        Assert.Equal(MutationFailureKind.Rejected, routed.Update(
            new VariableMutationBaseline("Path", VariableScope.User, true, "", EnvironmentValueKind.String), "x").Failure);

        var readOnly = new RegistryUserEnvironmentMutator(() => sandbox.OpenUser(writable: false), notifier, metadata);
        var denied = readOnly.Create("NEW_ONE", "v", false);
        Assert.Equal(MutationFailureKind.AccessDenied, denied.Failure);
        Assert.Equal("Access denied while changing 'NEW_ONE'.", denied.Message);

        var deleted = routed.Delete(new VariableMutationBaseline("JAVA_HOME", VariableScope.System, true, @"C:\Java", EnvironmentValueKind.String));
        Assert.True(deleted.PersistenceSucceeded);
        // Deleting a variable also clears its favourite mark.
        Assert.False(metadata.IsFavourite(new VariableKey(VariableScope.System, "JAVA_HOME")));
    }

    [Fact]
    public void MetadataHoldingValuesIsNotLoadedAndCorruptMetadataOpensEmpty()
    {
        using var sandbox = new Sandbox();
        // A metadata file that stores variable values is refused when loaded, by throwing.
        File.WriteAllText(Path.Combine(sandbox.Folder, "ui-metadata.json"), "{\"entries\":[{\"name\":\"A\",\"value\":\"secret\"}]}");

        Assert.Throws<InvalidOperationException>(() => new JsonUiMetadataStore(sandbox.Folder));

        // A cut-off file opens the window with no favourites rather than stopping it.
        File.WriteAllText(Path.Combine(sandbox.Folder, "ui-metadata.json"), "{\"entries\":[{\"scope\":\"User\",");
        sandbox.Set(VariableScope.User, "EDITOR", "code");
        // Startup still succeeds with the cut-off file; the store opens empty.
        var main = sandbox.Standard();
        Assert.Empty(main.MyVariables.VisibleRows);
        main.AllVariables.VisibleRows.Single().ToggleFavouriteCommand.Execute(null);
        Assert.Equal(["EDITOR"], main.MyVariables.VisibleRows.Select(row => row.Name));
    }
}
