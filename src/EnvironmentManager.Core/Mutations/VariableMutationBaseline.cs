/*
 * Records what a caller last saw of one variable, meaning its existence, raw value and kind, so a
 * mutator can compare that expectation with the live registry before changing it.
 */
using EnvironmentManager.Core.Models;

namespace EnvironmentManager.Core.Mutations;

public sealed class VariableMutationBaseline
{
    public VariableMutationBaseline(
        string name,
        VariableScope scope,
        bool expectedExists,
        string? expectedValue,
        EnvironmentValueKind? expectedKind)
    {
        // Only the name is checked, and it is stored untrimmed, so the mutators trim it before
        // building a create baseline.
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        Name = name;
        Scope = scope;
        ExpectedExists = expectedExists;
        ExpectedValue = expectedValue;
        ExpectedKind = expectedKind;
    }

    public string Name { get; }

    public VariableScope Scope { get; }

    public bool ExpectedExists { get; }

    public string? ExpectedValue { get; }

    public EnvironmentValueKind? ExpectedKind { get; }

    /// <summary>
    /// Defaults to User scope; the system mutator passes System explicitly.
    /// </summary>
    public static VariableMutationBaseline ForCreate(string name) =>
        ForCreate(name, VariableScope.User);

    public static VariableMutationBaseline ForCreate(string name, VariableScope scope) =>
        new(name, scope, expectedExists: false, expectedValue: null, expectedKind: null);

    /// <summary>
    /// Copies the record as it was seen and marks it as expected to exist.
    /// </summary>
    public static VariableMutationBaseline ForExisting(EnvironmentVariableRecord record) =>
        new(record.Name, record.Scope, expectedExists: true, expectedValue: record.Value, expectedKind: record.ValueKind);
}
