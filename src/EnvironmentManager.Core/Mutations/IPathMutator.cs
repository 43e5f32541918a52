namespace EnvironmentManager.Core.Mutations;

/// <summary>Writes the raw PATH text for a scope against a read baseline.</summary>
public interface IPathMutator
{
    /// <summary>
    /// Takes the whole raw PATH text for the scope, not individual entries.
    /// </summary>
    MutationResult Set(PathMutationBaseline baseline, string newRawText);
}
