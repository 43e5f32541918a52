/*
 * Creates, updates, deletes and recreates user-scope environment variables stored as values under
 * the current user's Environment registry key, and refuses System scope and PATH. Each public
 * operation validates its input and then goes through Write. Write opens a fresh key, compares the
 * caller's baseline with the live value, writes or deletes, reads the value back to confirm it,
 * updates the favourite flag in the UI metadata store, and then broadcasts an environment-change
 * notification. Expected failures come back as MutationResult values; a null baseline throws, and
 * exception types that Write does not catch propagate.
 */
using EnvironmentManager.Core.Metadata;
using EnvironmentManager.Core.Models;
using Microsoft.Win32;
using System.Runtime.Versioning;

namespace EnvironmentManager.Core.Mutations;

public sealed class RegistryUserEnvironmentMutator : IUserEnvironmentMutator, IEnvironmentVariableMutator
{
    /// <summary>
    /// Passed to the notifier after each confirmed write or delete; the Win32 notifier turns it
    /// into 5000 ms, which is inside its 1 to 60000 ms clamp.
    /// </summary>
    public static readonly TimeSpan NotifyTimeout = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Called once in Write and once more in ListUserNames for Create. This class disposes every
    /// key it returns, so the factory must hand out a new key on each call; a null return is
    /// reported as AccessDenied.
    /// </summary>
    private readonly Func<RegistryKey?> _openUserKeyWritable;
    private readonly IEnvironmentChangeNotifier _notifier;
    private readonly IUiMetadataStore _metadata;

    /// <summary>
    /// Uses the live HKEY_CURRENT_USER\Environment key opened for writing.
    /// </summary>
    public RegistryUserEnvironmentMutator(IEnvironmentChangeNotifier notifier, IUiMetadataStore metadata)
        : this(OpenLiveUserKey, notifier, metadata)
    {
    }

    /// <summary>
    /// Accepts any key factory; all three dependencies are required and a null one throws at
    /// construction.
    /// </summary>
    public RegistryUserEnvironmentMutator(
        Func<RegistryKey?> openUserKeyWritable,
        IEnvironmentChangeNotifier notifier,
        IUiMetadataStore metadata)
    {
        _openUserKeyWritable = openUserKeyWritable ?? throw new ArgumentNullException(nameof(openUserKeyWritable));
        _notifier = notifier ?? throw new ArgumentNullException(nameof(notifier));
        _metadata = metadata ?? throw new ArgumentNullException(nameof(metadata));
    }

    /// <summary>
    /// The scope-less overload always targets User.
    /// </summary>
    public MutationResult Create(string name, string value, bool addToFavourites)
    {
        return Create(VariableScope.User, name, value, addToFavourites);
    }

    /// <summary>
    /// Rejects every scope other than User before touching the registry. It then lists existing
    /// value names so ValidateCreate can block a duplicate compared case-insensitively, for example
    /// creating 'java_home' when 'JAVA_HOME' exists. The list is read through its own short-lived
    /// key before Write opens another.
    /// </summary>
    public MutationResult Create(VariableScope scope, string name, string value, bool addToFavourites)
    {
        if (scope != VariableScope.User)
            return MutationResult.Failed(MutationFailureKind.Rejected, "System variables require the administrator editor.");

        // existing is non-null whenever existingFailure is null, and the null-forgiving use below
        // relies on that.
        var (existing, existingFailure) = ListUserNames();
        if (existingFailure is not null)
            return existingFailure;

        var validation = VariableValidation.ValidateCreate(name, value, existing!);
        if (!validation.CanProceed)
            return MutationResult.Failed(MutationFailureKind.Validation, validation.ErrorMessage!);

        var baseline = VariableMutationBaseline.ForCreate(name.Trim());
        // A null value is stored as an empty string, and a variable created here is always a plain
        // String, never ExpandString.
        return Write(baseline, value ?? string.Empty, EnvironmentValueKind.String, isDelete: false, addToFavourites);
    }

    /// <summary>
    /// Only the value changes. The name comes from the baseline and is checked only against PATH,
    /// not against the name format, so an existing variable with an unusual name can still be
    /// edited.
    /// </summary>
    public MutationResult Update(VariableMutationBaseline baseline, string newValue)
    {
        ArgumentNullException.ThrowIfNull(baseline);

        if (baseline.Scope != VariableScope.User)
            return MutationResult.Failed(MutationFailureKind.Rejected, "System variables require the administrator editor.");

        if (VariableValidation.IsPathName(baseline.Name))
            return MutationResult.Failed(MutationFailureKind.Rejected, "PATH cannot be edited here. Use the PATH editor.");

        var validation = VariableValidation.ValidateUpdate(baseline.Name, newValue);
        if (!validation.CanProceed)
            return MutationResult.Failed(MutationFailureKind.Validation, validation.ErrorMessage!);

        // Keeps the variable's existing registry type when it is String or ExpandString; any other
        // expectation, including null or Unsupported, is written as String. For example, an
        // ExpandString baseline holding '%USERPROFILE%\tools' stays ExpandString after an edit.
        var kind = baseline.ExpectedKind is EnvironmentValueKind.String or EnvironmentValueKind.ExpandString
            ? baseline.ExpectedKind.Value
            : EnvironmentValueKind.String;

        return Write(baseline, newValue ?? string.Empty, kind, isDelete: false, addToFavourites: false);
    }

    public MutationResult Delete(VariableMutationBaseline baseline)
    {
        ArgumentNullException.ThrowIfNull(baseline);

        if (baseline.Scope != VariableScope.User)
            return MutationResult.Failed(MutationFailureKind.Rejected, "System variables require the administrator editor.");

        if (VariableValidation.IsPathName(baseline.Name))
            return MutationResult.Failed(MutationFailureKind.Rejected, "PATH cannot be deleted here. Use the PATH editor.");

        // Applies no value validation; Write still runs the conflict check against the live state
        // before anything is removed.
        return Write(baseline, string.Empty, EnvironmentValueKind.String, isDelete: true, addToFavourites: false);
    }

    /// <summary>
    /// The scope-less overload always targets User.
    /// </summary>
    public MutationResult Recreate(string name, string value, EnvironmentValueKind kind, bool addToFavourites)
    {
        return Recreate(VariableScope.User, name, value, kind, addToFavourites);
    }

    /// <summary>
    /// Restores a variable with a kind the caller chooses. Unlike Create, it does not list existing
    /// names, so there is no duplicate check, and it accepts ExpandString. The name and length
    /// checks are the same ones ValidateCreate applies, and Unsupported or other kinds are refused.
    /// </summary>
    public MutationResult Recreate(
        VariableScope scope,
        string name,
        string value,
        EnvironmentValueKind kind,
        bool addToFavourites)
    {
        if (scope != VariableScope.User)
            return MutationResult.Failed(MutationFailureKind.Rejected, "System variables require the administrator editor.");

        if (VariableValidation.IsPathName(name))
            return MutationResult.Failed(MutationFailureKind.Rejected, "PATH cannot be edited here. Use the PATH editor.");

        if (kind is not (EnvironmentValueKind.String or EnvironmentValueKind.ExpandString))
            return MutationResult.Failed(MutationFailureKind.Validation, "Unsupported registry value kind for recreate.");

        var nameError = VariableValidation.ValidateName(name);
        if (nameError is not null)
            return MutationResult.Failed(MutationFailureKind.Validation, nameError);

        var lengthError = VariableValidation.ValidateValueLength(value);
        if (lengthError is not null)
            return MutationResult.Failed(MutationFailureKind.Validation, lengthError);

        var baseline = VariableMutationBaseline.ForCreate(name.Trim());
        return Write(baseline, value ?? string.Empty, kind, isDelete: false, addToFavourites);
    }

    /// <summary>
    /// Shared body of every mutation, and its order matters. The conflict check runs on the value
    /// read just before writing. The favourite flag changes only after the read-back confirms the
    /// write. The notifier runs last, so a failed broadcast only changes the message and cannot
    /// hide a saved change.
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
            key = _openUserKeyWritable();
            if (key is null)
            {
                return MutationResult.Failed(MutationFailureKind.AccessDenied, "User environment variables could not be opened for writing.");
            }

            // Read before any change so the conflict check sees the current registry state, not
            // the state the caller loaded earlier.
            var before = ReadLive(key, baseline.Name);

            // A non-null result from the check is returned as it is, and nothing is written.
            var conflict = MutationConflictCheck.Evaluate(baseline, before.Exists, before.Value, before.Kind);
            if (conflict is not null)
                return conflict;

            if (isDelete)
            {
                // With throwOnMissingValue false, a value that is already gone does not raise an
                // exception; the read-back below still confirms that it is absent.
                key.DeleteValue(baseline.Name, throwOnMissingValue: false);
            }
            else
            {
                // Only ExpandString maps to the registry's expanding type; every other kind
                // reaching this point is written as plain String.
                var registryKind = kind == EnvironmentValueKind.ExpandString
                    ? RegistryValueKind.ExpandString
                    : RegistryValueKind.String;

                key.SetValue(baseline.Name, value, registryKind);
            }

            // Read back with the same case-insensitive lookup to confirm what the registry
            // actually holds.
            var after = ReadLive(key, baseline.Name);

            if (isDelete)
            {
                if (after.Exists)
                    return MutationResult.Failed(MutationFailureKind.ReadBackMismatch, $"Delete of '{baseline.Name}' did not take effect.");
            }
            else
            {
                // A save counts only if the value exists, its text matches ordinally (case and
                // whitespace included) and its kind matches. Because ReadLive does not expand
                // names, '%VAR%' text in an ExpandString value compares exactly as written.
                if (!after.Exists
                    || !string.Equals(after.Value, value, StringComparison.Ordinal)
                    || after.Kind != kind)
                {
                    return MutationResult.Failed(MutationFailureKind.ReadBackMismatch, $"Save of '{baseline.Name}' could not be verified after writing.");
                }
            }

            // Favourites are set only by create or recreate. Update passes false and leaves the
            // flag alone, while a delete clears it.
            if (!isDelete && addToFavourites)
                _metadata.SetFavourite(new VariableKey(VariableScope.User, baseline.Name), isFavourite: true);

            if (isDelete)
                _metadata.SetFavourite(new VariableKey(VariableScope.User, baseline.Name), isFavourite: false);

            // A notification failure never fails the mutation. The result is still Deleted or
            // Persisted, the notifier's error replaces the restart hint, and the notified flag is
            // passed through.
            var notified = _notifier.TryNotify(NotifyTimeout, out var notifyError);

            if (isDelete)
            {
                return MutationResult.Deleted(
                    notified
                        ? $"Deleted user variable '{baseline.Name}'. Restart open apps or terminals if they still show the old value."
                        : $"Deleted user variable '{baseline.Name}'. {notifyError}",
                    notified);
            }
            else
            {
                // after.Kind is non-null here because the read-back check required the value to
                // exist.
                return MutationResult.Persisted(
                    notified
                        ? $"Saved user variable '{baseline.Name}'. Restart open apps or terminals if they still show the old value."
                        : $"Saved user variable '{baseline.Name}'. {notifyError}",
                    after.Value,
                    after.Kind!.Value,
                    notified);
            }
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or System.Security.SecurityException)
        {
            // Permission failures from opening, reading or writing the key map to AccessDenied.
            return MutationResult.Failed(MutationFailureKind.AccessDenied, $"Access denied while changing '{baseline.Name}'.");
        }
        catch (Exception ex) when (ex is IOException or ArgumentException or ObjectDisposedException)
        {
            // Other expected registry failures map to Rejected, with only the exception type name
            // in the message; any other exception type propagates.
            return MutationResult.Failed(MutationFailureKind.Rejected, $"Could not change '{baseline.Name}' ({ex.GetType().Name}).");
        }
        finally
        {
            // Runs on every exit, including the early returns, so each opened key is released
            // exactly once.
            key?.Dispose();
        }
    }

    /// <summary>
    /// Lists value names through the same writable opener. A failure to open or list, including an
    /// IOException, becomes an AccessDenied result instead of an exception.
    /// </summary>
    private (IReadOnlyList<string>? Names, MutationResult? Failure) ListUserNames()
    {
        RegistryKey? key = null;
        try
        {
            key = _openUserKeyWritable();
            if (key is null)
                return (null, MutationResult.Failed(MutationFailureKind.AccessDenied, "User environment variables could not be opened for writing."));

            return (key.GetValueNames(), null);
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or System.Security.SecurityException or IOException)
        {
            return (null, MutationResult.Failed(MutationFailureKind.AccessDenied, $"User variables could not be listed ({ex.GetType().Name})."));
        }
        finally
        {
            key?.Dispose();
        }
    }

    /// <summary>
    /// When Exists is false, Value and Kind are null; a value of a non-string registry type exists
    /// with empty text and Unsupported kind.
    /// </summary>
    private readonly record struct LiveValue(bool Exists, string? Value, EnvironmentValueKind? Kind);

    /// <summary>
    /// Enumerates names and matches them case-insensitively, then reads by the stored spelling, so
    /// asking for 'Java_Home' finds 'JAVA_HOME'.
    /// </summary>
    private static LiveValue ReadLive(RegistryKey key, string name)
    {
        foreach (var valueName in key.GetValueNames())
        {
            if (!string.Equals(valueName, name, StringComparison.OrdinalIgnoreCase))
                continue;

            var kindByRegistry = key.GetValueKind(valueName);
            // Types other than String and ExpandString are reported as Unsupported without their
            // data being read.
            if (kindByRegistry is not (RegistryValueKind.String or RegistryValueKind.ExpandString))
                return new LiveValue(true, string.Empty, EnvironmentValueKind.Unsupported);

            var raw = key.GetValue(valueName, string.Empty, RegistryValueOptions.DoNotExpandEnvironmentNames);
            var text = raw as string ?? raw?.ToString() ?? string.Empty;
            var kind = kindByRegistry == RegistryValueKind.ExpandString ? EnvironmentValueKind.ExpandString : EnvironmentValueKind.String;
            return new LiveValue(true, text, kind);
        }

        return new LiveValue(false, null, null);
    }

    /// <summary>
    /// OpenSubKey returns null when the Environment subkey is absent, and callers report that as
    /// AccessDenied.
    /// </summary>
    private static RegistryKey? OpenLiveUserKey()
    {
        return Registry.CurrentUser.OpenSubKey("Environment", writable: true);
    }
}
