/*
 * Creates, updates, recreates and deletes machine-wide environment variables under the HKLM
 * Session Manager Environment key, then confirms each change by reading it back. Each public
 * operation first rejects non-System scopes and, where it checks for it, PATH, then runs
 * validation and hands off to Write. Write opens a fresh key, compares the live value with the
 * caller's baseline, applies the change, verifies it, updates favourites in the metadata store and
 * finally broadcasts the change. Most failures come back as MutationResult values; only the
 * exception types the catch filters name are turned into results.
 */
using EnvironmentManager.Core.Metadata;
using EnvironmentManager.Core.Models;
using Microsoft.Win32;

namespace EnvironmentManager.Core.Mutations;

public sealed class RegistrySystemEnvironmentMutator : ISystemEnvironmentMutator, IEnvironmentVariableMutator
{
    /// <summary>
    /// Time limit passed to the notifier on every confirmed change; a notification failure changes
    /// only the message and NotificationSucceeded, never PersistenceSucceeded.
    /// </summary>
    public static readonly TimeSpan NotifyTimeout = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Called once per Write and once per ListSystemNames, and the caller disposes the key it
    /// returns, so the factory must hand out a new handle each time; a null return is reported as
    /// AccessDenied.
    /// </summary>
    private readonly Func<RegistryKey?> _openSystemKeyWritable;
    private readonly IEnvironmentChangeNotifier _notifier;
    private readonly IUiMetadataStore _metadata;

    /// <summary>
    /// Binds the key factory to the live HKLM environment key opened with write access.
    /// </summary>
    public RegistrySystemEnvironmentMutator(IEnvironmentChangeNotifier notifier, IUiMetadataStore metadata)
        : this(OpenLiveSystemKey, notifier, metadata)
    {
    }

    /// <summary>
    /// Lets the registry key source be swapped; all three dependencies are required and a null one
    /// throws ArgumentNullException.
    /// </summary>
    public RegistrySystemEnvironmentMutator(
        Func<RegistryKey?> openSystemKeyWritable,
        IEnvironmentChangeNotifier notifier,
        IUiMetadataStore metadata)
    {
        _openSystemKeyWritable = openSystemKeyWritable ?? throw new ArgumentNullException(nameof(openSystemKeyWritable));
        _notifier = notifier ?? throw new ArgumentNullException(nameof(notifier));
        _metadata = metadata ?? throw new ArgumentNullException(nameof(metadata));
    }

    /// <summary>
    /// Interface overload that always targets System scope.
    /// </summary>
    public MutationResult Create(string name, string value, bool addToFavourites) =>
        Create(VariableScope.System, name, value, addToFavourites);

    public MutationResult Create(
        VariableScope scope,
        string name,
        string value,
        bool addToFavourites)
    {
        // The scope check runs before any registry access, so a User request never opens the HKLM
        // key.
        if (scope != VariableScope.System)
        {
            return MutationResult.Failed(
                MutationFailureKind.Rejected,
                "User variables must be written through the user mutator.");
        }

        // Names are listed on one key handle and Write later opens another, so whether a variable
        // appeared in between is decided by the conflict check in Write against the create
        // baseline.
        var (existingNames, listError) = ListSystemNames();
        if (listError is not null)
        {
            return listError;
        }

        var validation = VariableValidation.ValidateCreate(name, value, existingNames);
        if (!validation.CanProceed)
        {
            return MutationResult.Failed(MutationFailureKind.Validation, validation.ErrorMessage!);
        }

        // The baseline and registry write use the trimmed name while validation saw the untrimmed
        // one; a null value is stored as an empty string, always with the plain String kind.
        var baseline = VariableMutationBaseline.ForCreate(name.Trim(), VariableScope.System);
        return Write(baseline, value ?? string.Empty, EnvironmentValueKind.String, isDelete: false, addToFavourites);
    }

    public MutationResult Update(VariableMutationBaseline baseline, string newValue)
    {
        ArgumentNullException.ThrowIfNull(baseline);
        if (baseline.Scope != VariableScope.System)
        {
            return MutationResult.Failed(
                MutationFailureKind.Rejected,
                "User variables must be written through the user mutator.");
        }

        if (VariableValidation.IsPathName(baseline.Name))
        {
            return MutationResult.Failed(MutationFailureKind.Rejected, "PATH cannot be edited here. Use the PATH editor.");
        }

        var validation = VariableValidation.ValidateUpdate(baseline.Name, newValue);
        if (!validation.CanProceed)
        {
            return MutationResult.Failed(MutationFailureKind.Validation, validation.ErrorMessage!);
        }

        // Only an ExpandString baseline keeps its kind; a String or null expected kind leads to a
        // plain REG_SZ write.
        var expectedKind = baseline.ExpectedKind is EnvironmentValueKind.ExpandString
            ? EnvironmentValueKind.ExpandString
            : EnvironmentValueKind.String;
        return Write(baseline, newValue ?? string.Empty, expectedKind, isDelete: false, addToFavourites: false);
    }

    public MutationResult Delete(VariableMutationBaseline baseline)
    {
        ArgumentNullException.ThrowIfNull(baseline);
        if (baseline.Scope != VariableScope.System)
        {
            return MutationResult.Failed(
                MutationFailureKind.Rejected,
                "User variables must be written through the user mutator.");
        }

        if (VariableValidation.IsPathName(baseline.Name))
        {
            return MutationResult.Failed(MutationFailureKind.Rejected, "PATH cannot be deleted here. Use the PATH editor.");
        }

        // The empty value and String kind only fill Write's parameters; when isDelete is true
        // Write ignores both and verifies absence instead.
        return Write(baseline, string.Empty, EnvironmentValueKind.String, isDelete: true, addToFavourites: false);
    }

    /// <summary>
    /// Interface overload that always targets System scope.
    /// </summary>
    public MutationResult Recreate(string name, string value, EnvironmentValueKind kind, bool addToFavourites) =>
        Recreate(VariableScope.System, name, value, kind, addToFavourites);

    public MutationResult Recreate(
        VariableScope scope,
        string name,
        string value,
        EnvironmentValueKind kind,
        bool addToFavourites)
    {
        if (scope != VariableScope.System)
        {
            return MutationResult.Failed(
                MutationFailureKind.Rejected,
                "User variables must be written through the user mutator.");
        }

        if (VariableValidation.IsPathName(name))
        {
            return MutationResult.Failed(MutationFailureKind.Rejected, "PATH cannot be edited here. Use the PATH editor.");
        }

        // Unlike Create, Recreate may restore an ExpandString value; any other kind, including
        // Unsupported, is refused before the registry is touched.
        if (kind != EnvironmentValueKind.String && kind != EnvironmentValueKind.ExpandString)
        {
            return MutationResult.Failed(MutationFailureKind.Validation, "Unsupported registry value kind for recreate.");
        }

        // Only name and length checks run here, with no list of existing names, so whether the
        // name already exists is decided solely by the conflict check inside Write.
        var nameError = VariableValidation.ValidateName(name);
        if (nameError is not null)
        {
            return MutationResult.Failed(MutationFailureKind.Validation, nameError);
        }

        var valueError = VariableValidation.ValidateValueLength(value);
        if (valueError is not null)
        {
            return MutationResult.Failed(MutationFailureKind.Validation, valueError);
        }

        var baseline = VariableMutationBaseline.ForCreate(name.Trim(), VariableScope.System);
        return Write(baseline, value ?? string.Empty, kind, isDelete: false, addToFavourites);
    }

    /// <summary>
    /// Snapshot of one registry value: when Exists is false, Value and Kind are null; a value of a
    /// non-string registry type is reported as existing, with empty text and kind Unsupported.
    /// </summary>
    private readonly record struct LiveValue(bool Exists, string? Value, EnvironmentValueKind? Kind);

    /// <summary>
    /// Steps run in a fixed order: conflict check, change, read-back, favourites, then
    /// notification, so favourites and the broadcast happen only after the registry confirms the
    /// change. The key is disposed in finally on every exit, including early returns.
    /// </summary>
    private MutationResult Write(
        VariableMutationBaseline baseline,
        string value,
        EnvironmentValueKind kind,
        bool isDelete,
        bool addToFavourites)
    {
        RegistryKey? key = null;
        try
        {
            key = _openSystemKeyWritable();
            if (key is null)
            {
                return MutationResult.Failed(
                    MutationFailureKind.AccessDenied,
                    "System environment variables could not be opened for writing.");
            }

            // The live state is read from the same handle that will be written, immediately before
            // the write.
            var live = ReadLive(key, baseline.Name);
            var conflict = MutationConflictCheck.Evaluate(baseline, live.Exists, live.Value, live.Kind);
            if (conflict is not null)
            {
                return conflict;
            }

            if (isDelete)
            {
                // Passing throwOnMissingValue false makes deleting an already absent value a
                // no-op; the read-back below still confirms absence.
                key.DeleteValue(baseline.Name, throwOnMissingValue: false);
            }
            else
            {
                var registryKind = kind == EnvironmentValueKind.ExpandString
                    ? RegistryValueKind.ExpandString
                    : RegistryValueKind.String;
                key.SetValue(baseline.Name, value, registryKind);
            }

            var readBack = ReadLive(key, baseline.Name);
            // Verification is exact, using ordinal string equality plus a matching kind. For
            // example, writing "%ProgramFiles%\Tool" as ExpandString passes only if the same
            // unexpanded text comes back as ExpandString.
            var verified = isDelete
                ? !readBack.Exists
                : readBack.Exists && readBack.Value == value && readBack.Kind == kind;

            if (!verified)
            {
                return MutationResult.Failed(
                    MutationFailureKind.ReadBackMismatch,
                    isDelete
                        ? $"Delete of '{baseline.Name}' did not take effect."
                        : $"Save of '{baseline.Name}' could not be verified after writing.");
            }

            // The favourite is added only after verification, so a failed or unconfirmed save
            // never leaves one behind.
            if (!isDelete && addToFavourites)
            {
                _metadata.SetFavourite(new VariableKey(VariableScope.System, baseline.Name), isFavourite: true);
            }

            if (isDelete)
            {
                // Retire favourite when the variable is removed.
                _metadata.SetFavourite(new VariableKey(VariableScope.System, baseline.Name), isFavourite: false);
            }

            // The broadcast comes after the registry and metadata updates; if it fails,
            // notifyError replaces the restart hint in the success message.
            var notified = _notifier.TryNotify(NotifyTimeout, out var notifyError);
            if (isDelete)
            {
                var deleted = $"Deleted system variable '{baseline.Name}'.";
                return MutationResult.Deleted(
                    notified
                        ? deleted + " Restart open apps or terminals if they still show the old value."
                        : $"{deleted} {notifyError}",
                    notified);
            }

            var saved = $"Saved system variable '{baseline.Name}'.";
            // The null-forgiving reads hold because verification required Exists, and ReadLive
            // sets Value and Kind whenever Exists is true.
            return MutationResult.Persisted(
                notified
                    ? saved + " Restart open apps or terminals if they still show the old value."
                    : $"{saved} {notifyError}",
                readBack.Value!,
                readBack.Kind!.Value,
                notified);
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or System.Security.SecurityException)
        {
            // Permission failures map to AccessDenied; exception types not named in either filter
            // propagate to the caller.
            return MutationResult.Failed(MutationFailureKind.AccessDenied, $"Access denied while changing '{baseline.Name}'.");
        }
        catch (Exception ex) when (ex is System.IO.IOException or ArgumentException or ObjectDisposedException)
        {
            // I/O, argument and disposed-key failures map to Rejected, and the message carries the
            // exception type name.
            return MutationResult.Failed(MutationFailureKind.Rejected, $"Could not change '{baseline.Name}' ({ex.GetType().Name}).");
        }
        finally
        {
            key?.Dispose();
        }
    }

    /// <summary>
    /// Returns either the names or an error result, never both. It opens the key writable just as
    /// Write does, so a caller without write rights fails here before validation runs.
    /// </summary>
    private (IReadOnlyList<string>? Names, MutationResult? Error) ListSystemNames()
    {
        RegistryKey? key = null;
        try
        {
            key = _openSystemKeyWritable();
            if (key is null)
            {
                return (null, MutationResult.Failed(
                    MutationFailureKind.AccessDenied,
                    "System environment variables could not be opened for writing."));
            }

            // GetValueNames returns every value under the key regardless of its type, and
            // ValidateCreate receives these names as read.
            return (key.GetValueNames(), null);
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or System.Security.SecurityException or System.IO.IOException)
        {
            return (null, MutationResult.Failed(
                MutationFailureKind.AccessDenied,
                $"System variables could not be listed ({ex.GetType().Name})."));
        }
        finally
        {
            key?.Dispose();
        }
    }

    /// <summary>
    /// Matches the name case-insensitively and returns on the first match, so "path" finds a value
    /// stored as "Path".
    /// </summary>
    private static LiveValue ReadLive(RegistryKey key, string name)
    {
        foreach (var valueName in key.GetValueNames())
        {
            if (!string.Equals(valueName, name, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var registryKind = key.GetValueKind(valueName);
            if (registryKind is not (RegistryValueKind.String or RegistryValueKind.ExpandString))
            {
                return new LiveValue(true, string.Empty, EnvironmentValueKind.Unsupported);
            }

            // DoNotExpandEnvironmentNames keeps %VAR% references unexpanded, so the read-back can
            // be compared with the raw text that was written.
            var raw = key.GetValue(valueName, string.Empty, RegistryValueOptions.DoNotExpandEnvironmentNames);
            // Falls back to ToString and then to empty text if the stored object is not a string.
            var text = raw as string ?? raw?.ToString() ?? string.Empty;
            return new LiveValue(
                true,
                text,
                registryKind == RegistryValueKind.ExpandString
                    ? EnvironmentValueKind.ExpandString
                    : EnvironmentValueKind.String);
        }

        return new LiveValue(false, null, null);
    }

    /// <summary>
    /// OpenSubKey returns null when the key does not exist, and Write and ListSystemNames report
    /// that null as AccessDenied.
    /// </summary>
    private static RegistryKey? OpenLiveSystemKey() =>
        Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment", writable: true);
}
