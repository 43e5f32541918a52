/*
 * Saves the machine-wide PATH value under the HKLM Session Manager Environment key, using the same
 * guarded sequence as the system variable mutator. It opens a fresh key, compares the live PATH
 * with the caller's baseline, validates length, writes, reads back, then broadcasts. The PATH
 * baseline is translated into a VariableMutationBaseline named Path so the shared conflict check
 * can be reused. No favourites are touched, and empty text is written as an empty value rather
 * than deleting PATH.
 */
using EnvironmentManager.Core.Models;
using Microsoft.Win32;

namespace EnvironmentManager.Core.Mutations;

public sealed class RegistrySystemPathMutator : ISystemPathMutator, IPathMutator
{
    /// <summary>
    /// Lookups in ReadLivePath match this name case-insensitively, so a value stored as PATH is
    /// still found.
    /// </summary>
    public const string PathValueName = "Path";

    public static readonly TimeSpan NotifyTimeout = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Invoked once per Set, and Set disposes the returned key in its finally block.
    /// </summary>
    private readonly Func<RegistryKey?> _openSystemKeyWritable;
    private readonly IEnvironmentChangeNotifier _notifier;

    public RegistrySystemPathMutator(IEnvironmentChangeNotifier notifier)
        : this(OpenLiveSystemKey, notifier)
    {
    }

    public RegistrySystemPathMutator(
        Func<RegistryKey?> openSystemKeyWritable,
        IEnvironmentChangeNotifier notifier)
    {
        _openSystemKeyWritable = openSystemKeyWritable ?? throw new ArgumentNullException(nameof(openSystemKeyWritable));
        _notifier = notifier ?? throw new ArgumentNullException(nameof(notifier));
    }

    public MutationResult Set(PathMutationBaseline baseline, string newRawText)
    {
        ArgumentNullException.ThrowIfNull(baseline);
        if (baseline.Scope != VariableScope.System)
        {
            return MutationResult.Failed(
                MutationFailureKind.Rejected,
                "User variables must be written through the user mutator.");
        }

        // A null text is treated as empty and written as an empty PATH value.
        var value = newRawText ?? string.Empty;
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

            var live = ReadLivePath(key);
            // Scope is fixed to System here because the check above already rejected any other
            // scope.
            var expected = new VariableMutationBaseline(
                PathValueName, VariableScope.System, baseline.ExpectedExists, baseline.ExpectedRawText, baseline.ExpectedKind);
            var conflict = MutationConflictCheck.Evaluate(expected, live.Exists, live.Value, live.Kind);
            if (conflict is not null)
            {
                return conflict;
            }

            // Length validation runs after the conflict check, so a stale baseline is reported as
            // a conflict even when the new text is also too long.
            var valueError = VariableValidation.ValidateValueLength(value);
            if (valueError is not null)
            {
                return MutationResult.Failed(MutationFailureKind.Validation, valueError);
            }

            // A missing PATH (null expected kind) is created as ExpandString, and a String PATH
            // stays String.
            var kind = baseline.ExpectedKind ?? EnvironmentValueKind.ExpandString;
            key.SetValue(
                PathValueName,
                value,
                kind == EnvironmentValueKind.String ? RegistryValueKind.String : RegistryValueKind.ExpandString);

            var readBack = ReadLivePath(key);
            // The unexpanded text and the kind must both match what was written, or the save is
            // reported as a ReadBackMismatch.
            if (!(readBack.Exists && readBack.Value == value && readBack.Kind == kind))
            {
                return MutationResult.Failed(
                    MutationFailureKind.ReadBackMismatch,
                    "Save of system PATH could not be verified after writing.");
            }

            // A failed broadcast leaves the save successful and only swaps the restart hint for
            // notifyError.
            var notified = _notifier.TryNotify(NotifyTimeout, out var notifyError);
            var saved = "Saved system PATH.";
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
            return MutationResult.Failed(MutationFailureKind.AccessDenied, $"Access denied while changing '{PathValueName}'.");
        }
        catch (Exception ex) when (ex is System.IO.IOException or ArgumentException or ObjectDisposedException)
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
    /// Returns the first value named Path in any casing. Non-string types come back as existing
    /// with kind Unsupported, and DoNotExpandEnvironmentNames keeps %VAR% text raw for comparison.
    /// </summary>
    private static LiveValue ReadLivePath(RegistryKey key)
    {
        foreach (var name in key.GetValueNames())
        {
            if (!string.Equals(name, PathValueName, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var kind = key.GetValueKind(name);
            if (kind is not (RegistryValueKind.String or RegistryValueKind.ExpandString))
            {
                return new LiveValue(true, string.Empty, EnvironmentValueKind.Unsupported);
            }

            var raw = key.GetValue(name, string.Empty, RegistryValueOptions.DoNotExpandEnvironmentNames);
            var value = raw as string ?? raw?.ToString() ?? string.Empty;
            return new LiveValue(
                true,
                value,
                kind == RegistryValueKind.ExpandString ? EnvironmentValueKind.ExpandString : EnvironmentValueKind.String);
        }

        return new LiveValue(false, null, null);
    }

    private static RegistryKey? OpenLiveSystemKey() =>
        Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment", writable: true);
}
