/*
 * Replaces the whole user PATH value under the current user's Environment key with raw text from
 * the caller, but only after checking that the live value still matches the caller's baseline. It
 * follows the same sequence as the user variable mutator: open a fresh key, read the live Path,
 * run the shared conflict check, validate length, write, read back and compare, then broadcast a
 * change notification. A failed notification only alters the message, and the key is disposed on
 * every exit.
 */
using EnvironmentManager.Core.Models;
using Microsoft.Win32;
using System.Runtime.Versioning;

namespace EnvironmentManager.Core.Mutations;

public sealed class RegistryUserPathMutator : IUserPathMutator, IPathMutator
{
    /// <summary>
    /// The registry value name that is written; lookups match it case-insensitively, so an existing
    /// 'PATH' or 'path' value is found.
    /// </summary>
    public const string PathValueName = "Path";

    public static readonly TimeSpan NotifyTimeout = TimeSpan.FromSeconds(5);

    private readonly Func<RegistryKey?> _openUserKeyWritable;
    private readonly IEnvironmentChangeNotifier _notifier;

    public RegistryUserPathMutator(IEnvironmentChangeNotifier notifier)
        : this(OpenLiveUserKey, notifier)
    {
    }

    public RegistryUserPathMutator(Func<RegistryKey?> openUserKeyWritable, IEnvironmentChangeNotifier notifier)
    {
        _openUserKeyWritable = openUserKeyWritable
                               ?? throw new ArgumentNullException(nameof(openUserKeyWritable));
        _notifier = notifier ?? throw new ArgumentNullException(nameof(notifier));
    }

    /// <summary>
    /// A null newRawText saves an empty PATH.
    /// </summary>
    public MutationResult Set(PathMutationBaseline baseline, string newRawText)
    {
        ArgumentNullException.ThrowIfNull(baseline);

        if (baseline.Scope != VariableScope.User)
            return MutationResult.Failed(MutationFailureKind.Rejected, "System variables require the administrator editor.");

        var value = newRawText ?? string.Empty;
        RegistryKey? key = null;

        try
        {
            key = _openUserKeyWritable();
            if (key is null)
                return MutationResult.Failed(MutationFailureKind.AccessDenied, "User environment variables could not be opened for writing.");

            var before = ReadLivePath(key);
            // Re-expresses the PATH baseline as a variable baseline named Path so the shared
            // conflict check can be reused.
            var expected = new VariableMutationBaseline(
                PathValueName, VariableScope.User, baseline.ExpectedExists, baseline.ExpectedRawText, baseline.ExpectedKind);

            var conflict = MutationConflictCheck.Evaluate(expected, before.Exists, before.Value, before.Kind);
            if (conflict is not null)
                return conflict;

            // Length is checked only after the conflict check, so a stale baseline is reported as
            // a conflict even when the new text is also too long.
            var lengthError = VariableValidation.ValidateValueLength(value);
            if (lengthError is not null)
                return MutationResult.Failed(MutationFailureKind.Validation, lengthError);

            // A missing expected kind defaults to ExpandString, so entries like
            // '%USERPROFILE%\bin' keep expanding; only an explicit String writes a plain String.
            var kind = baseline.ExpectedKind ?? EnvironmentValueKind.ExpandString;
            var registryKind = kind == EnvironmentValueKind.String
                ? RegistryValueKind.String
                : RegistryValueKind.ExpandString;

            key.SetValue(PathValueName, value, registryKind);

            var after = ReadLivePath(key);
            // Verification requires the value to exist, the text to be ordinally equal and the
            // kind to match. The read does not expand names, so references compare as they were
            // written.
            if (!after.Exists
                || !string.Equals(after.Value, value, StringComparison.Ordinal)
                || after.Kind != kind)
            {
                return MutationResult.Failed(MutationFailureKind.ReadBackMismatch, "Save of user PATH could not be verified after writing.");
            }

            var notified = _notifier.TryNotify(NotifyTimeout, out var notifyError);

            // after.Value is non-null here because the read-back required the value to exist.
            return MutationResult.Persisted(
                notified
                    ? "Saved user PATH. Restart open apps or terminals if they still show the old value."
                    : $"Saved user PATH. {notifyError}",
                after.Value!,
                after.Kind!.Value,
                notified);
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or System.Security.SecurityException)
        {
            // Permission failures map to AccessDenied and other expected registry errors map to
            // Rejected with only the exception type name; any other exception type propagates.
            return MutationResult.Failed(MutationFailureKind.AccessDenied, $"Access denied while changing '{PathValueName}'.");
        }
        catch (Exception ex) when (ex is IOException or ArgumentException or ObjectDisposedException)
        {
            return MutationResult.Failed(MutationFailureKind.Rejected, $"Could not change '{PathValueName}' ({ex.GetType().Name}).");
        }
        finally
        {
            key?.Dispose();
        }
    }

    private readonly record struct LiveValue(bool Exists, string? Value, EnvironmentValueKind? Kind);

    /// <summary>
    /// A Path value of a non-string type is reported as existing with empty text and Unsupported
    /// kind, so the conflict check sees it rather than an absent value.
    /// </summary>
    private static LiveValue ReadLivePath(RegistryKey key)
    {
        foreach (var name in key.GetValueNames())
        {
            if (!string.Equals(name, PathValueName, StringComparison.OrdinalIgnoreCase))
                continue;

            var kind = key.GetValueKind(name);
            if (kind is not (RegistryValueKind.String or RegistryValueKind.ExpandString))
                return new LiveValue(true, string.Empty, EnvironmentValueKind.Unsupported);

            var raw = key.GetValue(name, string.Empty, RegistryValueOptions.DoNotExpandEnvironmentNames);
            var text = raw as string ?? raw?.ToString() ?? string.Empty;
            var valueKind = kind == RegistryValueKind.ExpandString
                ? EnvironmentValueKind.ExpandString
                : EnvironmentValueKind.String;

            return new LiveValue(true, text, valueKind);
        }

        return new LiveValue(false, null, null);
    }

    /// <summary>
    /// Returns null when the Environment subkey is absent, which Set reports as AccessDenied.
    /// </summary>
    private static RegistryKey? OpenLiveUserKey()
    {
        return Registry.CurrentUser.OpenSubKey("Environment", writable: true);
    }
}
