using EnvironmentManager.Core.Models;
using EnvironmentManager.Core.Path;

namespace EnvironmentManager.Core.Mutations;

/// <summary>
/// A point-in-time reading of PATH, including the raw text that was loaded. Saves
/// compare the live PATH against this before writing.
/// </summary>
public sealed class PathMutationBaseline
{
    /// <summary>
    /// A null raw text becomes empty, so a missing PATH and an empty one share ExpectedRawText.
    /// Only ExpectedExists tells them apart.
    /// </summary>
    public PathMutationBaseline(
        bool expectedExists,
        string expectedRawText,
        EnvironmentValueKind? expectedKind,
        VariableScope scope = VariableScope.User)
    {
        ExpectedExists = expectedExists;
        ExpectedRawText = expectedRawText ?? string.Empty;
        ExpectedKind = expectedKind;
        Scope = scope;
    }

    public bool ExpectedExists { get; }

    public string ExpectedRawText { get; }

    public EnvironmentValueKind? ExpectedKind { get; }

    public VariableScope Scope { get; }

    /// <summary>
    /// Scope is taken from the snapshot here, whereas FromWorkingDocument takes it from the caller.
    /// </summary>
    public static PathMutationBaseline FromSnapshot(PathSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        return new PathMutationBaseline(
            snapshot.Exists,
            snapshot.RawText,
            snapshot.Kind,
            snapshot.Scope);
    }

    /// <summary>
    /// Baseline matching what <see cref="PathWorkingDocument"/> captured when it loaded
    /// (or last accepted after a successful save).
    /// </summary>
    public static PathMutationBaseline FromWorkingDocument(
        PathWorkingDocument document,
        VariableScope scope)
    {
        ArgumentNullException.ThrowIfNull(document);

        return new PathMutationBaseline(
            document.BaselineExists,
            document.BaselineRaw,
            document.BaselineKind,
            scope);
    }
}

/// <summary>
/// Compares a captured baseline against a live reading before a save, so an
/// environment change from outside this app never gets silently overwritten.
/// </summary>
public static class MutationConflictCheck
{
    /// <summary>
    /// Returns a conflict result when the live state no longer matches the baseline
    /// (externally created, removed, re-typed, or changed), or null when the
    /// baseline still matches and the save may proceed.
    /// </summary>
    public static MutationResult? Evaluate(
        VariableMutationBaseline baseline,
        bool liveExists,
        string? liveValue,
        EnvironmentValueKind? liveKind)
    {
        ArgumentNullException.ThrowIfNull(baseline);

        // A live value the baseline did not expect is a Conflict (created externally). An expected
        // value that is gone is TargetMissing.
        if (baseline.ExpectedExists != liveExists)
        {
            var kind = liveExists
                ? MutationFailureKind.Conflict
                : MutationFailureKind.TargetMissing;
            var verb = liveExists ? "was created externally since this screen loaded" : "was removed externally since this screen loaded";
            return MutationResult.Failed(kind, $"'{baseline.Name}' {verb}. Reload before continuing.");
        }

        if (!baseline.ExpectedExists)
        {
            // Both sides absent: nothing to compare.
            return null;
        }

        // Kind and value must both match. The value comparison is ordinal, so a change in letter
        // case alone is a conflict. A live value re-typed to Unsupported also fails the kind test.
        if (liveKind != baseline.ExpectedKind
            || !string.Equals(liveValue, baseline.ExpectedValue, StringComparison.Ordinal))
        {
            return MutationResult.Failed(
                MutationFailureKind.Conflict,
                $"'{baseline.Name}' changed externally since this screen loaded. Reload before continuing.");
        }

        return null;
    }
}

/// <summary>
/// Mutator that rejects every save, for stages without persistence.
/// </summary>
public sealed class DisabledUserEnvironmentMutator : IUserEnvironmentMutator, IEnvironmentVariableMutator
{
    /// <summary>
    /// No state and a private constructor: the shared Instance is the only object.
    /// </summary>
    private DisabledUserEnvironmentMutator()
    {
    }

    public MutationResult Create(string name, string value, bool addToFavourites) => Rejected();

    public MutationResult Create(VariableScope scope, string name, string value, bool addToFavourites) =>
        Rejected();

    public MutationResult Update(VariableMutationBaseline baseline, string newValue) => Rejected();

    public MutationResult Delete(VariableMutationBaseline baseline) => Rejected();

    public MutationResult Recreate(
        string name,
        string value,
        EnvironmentValueKind kind,
        bool addToFavourites) =>
        Rejected();

    public MutationResult Recreate(
        VariableScope scope,
        string name,
        string value,
        EnvironmentValueKind kind,
        bool addToFavourites) =>
        Rejected();

    /// <summary>
    /// Every operation fails as Rejected without reading or writing anything, whatever arguments it
    /// gets.
    /// </summary>
    private static MutationResult Rejected() =>
        MutationResult.Failed(
            MutationFailureKind.Rejected,
            "Saving environment variables is not available in this stage.");

    public static DisabledUserEnvironmentMutator Instance { get; } = new();
}

/// <summary>
/// PATH mutator that rejects every save, for stages without PATH persistence.
/// </summary>
public sealed class DisabledUserPathMutator : IUserPathMutator, IPathMutator
{
    /// <summary>
    /// Single shared Instance, as with the variable mutator.
    /// </summary>
    private DisabledUserPathMutator()
    {
    }

    public MutationResult Set(PathMutationBaseline baseline, string newRawText) =>
        MutationResult.Failed(
            MutationFailureKind.Rejected,
            "Saving PATH is not available in this stage.");

    public static DisabledUserPathMutator Instance { get; } = new();
}

/// <summary>
/// Test-only: counts notifier invocations without touching Windows.
/// </summary>
public sealed class RecordingEnvironmentChangeNotifier : IEnvironmentChangeNotifier
{
    public int CallCount { get; private set; }

    /// <summary>
    /// Defaults to success until a test sets it to false.
    /// </summary>
    public bool NextResult { get; set; } = true;

    public string? NextError { get; set; }

    /// <summary>
    /// Counts every call whatever the outcome; the timeout is ignored.
    /// </summary>
    public bool TryNotify(TimeSpan timeout, out string? errorMessage)
    {
        CallCount++;
        // Success always gives a null message. Failure uses NextError, or the timeout text when
        // that is null.
        errorMessage = NextResult ? null : NextError ?? "Environment-change notification timed out.";
        return NextResult;
    }
}
