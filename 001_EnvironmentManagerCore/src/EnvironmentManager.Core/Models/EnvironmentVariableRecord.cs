namespace EnvironmentManager.Core.Models;

/// <summary>Stable identity for favourite and metadata targeting within this profile. DevEnvironmentDocument treats the pair (scope, exact name) as durable identity.</summary>
public readonly record struct VariableKey : IEquatable<VariableKey>
{
    public VariableKey(VariableScope Scope, string Name) : this()
    {
        if (string.IsNullOrWhiteSpace(Name))
        {
            throw new ArgumentException("Variable names are required.", nameof(Name));
        }

        this.Scope = Scope;
        this.Name = Name;
    }

    public VariableScope Scope { get; init; }

    public string Name { get; init; }

    public override string ToString() => $"{Scope}:{Name}";
}

/// <summary>Immutable row shown in the record list. Values remain in the registry scope only; this profile never copies secrets to disk — metadata stores names and flags only (ADR_0008).</summary>
public sealed class EnvironmentVariableRecord
{
    public EnvironmentVariableRecord(
        string name,
        string value,
        VariableScope scope,
        EnvironmentValueKind valueKind = EnvironmentValueKind.String,
        bool isFavourite = false,
        bool isMasked = false,
        string? unsupportedReason = null)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("Variable names are required.", nameof(name));
        }

        if (valueKind == EnvironmentValueKind.Unsupported && string.IsNullOrWhiteSpace(unsupportedReason))
        {
            throw new ArgumentException("Unsupported values need a diagnostic reason.", nameof(unsupportedReason));
        }

        Name = name;
        Value = value ?? throw new ArgumentNullException(nameof(value));
        Scope = scope;
        ValueKind = valueKind;
        IsFavourite = isFavourite;
        IsMasked = isMasked;
        UnsupportedReason = unsupportedReason;
    }

    public string Name { get; }

    public string Value { get; }

    public VariableScope Scope { get; }

    public EnvironmentValueKind ValueKind { get; }

    public bool IsFavourite { get; }

    public bool IsMasked { get; }

    /// <summary>Set when the Registry type is not <see cref="EnvironmentValueKind.String"/> or <see cref="EnvironmentValueKind.ExpandString"/> (ADR_0006).</summary>
    public string? UnsupportedReason { get; }

    public bool IsUnsupported => ValueKind == EnvironmentValueKind.Unsupported;
}
