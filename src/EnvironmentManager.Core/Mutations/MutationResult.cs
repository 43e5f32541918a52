/*
 * Immutable outcome of a create, update, delete or PATH save, built only through three factories
 * so the flags stay consistent. Persisted and Deleted set PersistenceSucceeded and leave Failure
 * null, while Failed sets both success flags false and carries a failure kind.
 * NotificationSucceeded can be false on a success, meaning the registry change held but the
 * broadcast did not.
 */
using EnvironmentManager.Core.Models;

namespace EnvironmentManager.Core.Mutations;

public sealed class MutationResult
{
    private MutationResult(
        bool persistenceSucceeded,
        bool notificationSucceeded,
        MutationFailureKind? failure,
        string message,
        string? readBackValue,
        EnvironmentValueKind? readBackKind)
    {
        PersistenceSucceeded = persistenceSucceeded;
        NotificationSucceeded = notificationSucceeded;
        Failure = failure;
        Message = message;
        ReadBackValue = readBackValue;
        ReadBackKind = readBackKind;
    }

    public bool PersistenceSucceeded { get; }

    public bool NotificationSucceeded { get; }

    public MutationFailureKind? Failure { get; }

    public string Message { get; }

    /// <summary>
    /// Null for deletions and failures; on Persisted it holds the text read back after writing, not
    /// the requested text.
    /// </summary>
    public string? ReadBackValue { get; }

    public EnvironmentValueKind? ReadBackKind { get; }

    public static MutationResult Persisted(
        string message,
        string readBackValue,
        EnvironmentValueKind readBackKind,
        bool notificationSucceeded) =>
        new(
            persistenceSucceeded: true,
            notificationSucceeded: notificationSucceeded,
            failure: null,
            message: message,
            readBackValue: readBackValue,
            readBackKind: readBackKind);

    public static MutationResult Deleted(string message, bool notificationSucceeded) =>
        new(
            persistenceSucceeded: true,
            notificationSucceeded: notificationSucceeded,
            failure: null,
            message: message,
            readBackValue: null,
            readBackKind: null);

    public static MutationResult Failed(MutationFailureKind failure, string message) =>
        new(false, false, failure, message, null, null);
}
