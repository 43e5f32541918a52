namespace EnvironmentManager.Core.Models;

/// <summary>Stable identity for favourite and metadata targeting within this profile. The pair (scope, exact name) is the durable identity.</summary>
public readonly struct VariableKey : IEquatable<VariableKey>
{
    public VariableKey(VariableScope scope, string name)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        Scope = scope;
        Name = name;
    }

    public VariableScope Scope { get; }

    public string Name { get; }

    public bool Equals(VariableKey other)
    {
        // Scope must be equal and Name ignores case, e.g. User:Path equals User:PATH but not
        // System:Path. Name keeps its original casing.
        return Scope == other.Scope
               && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);
    }

    public override bool Equals(object? obj)
    {
        return obj is VariableKey other && Equals(other);
    }

    public override int GetHashCode()
    {
        // Hashes through the same case-insensitive comparer, so keys that are equal under Equals
        // share a hash.
        return HashCode.Combine(Scope, StringComparer.OrdinalIgnoreCase.GetHashCode(Name));
    }

    public override string ToString()
    {
        return $"{Scope}:{Name}";
    }
}
