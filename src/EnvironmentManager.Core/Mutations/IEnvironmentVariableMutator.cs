/*
 * Declares single-variable writes. Create and Recreate come with and without an explicit scope,
 * while Update and Delete take a VariableMutationBaseline instead of a name. Every call returns a
 * MutationResult.
 */
using EnvironmentManager.Core.Models;

namespace EnvironmentManager.Core.Mutations;

/// <summary>Writes single environment variables; every call reports a typed result.</summary>
public interface IEnvironmentVariableMutator
{
    MutationResult Create(string name, string value, bool addToFavourites);

    MutationResult Create(VariableScope scope, string name, string value, bool addToFavourites);

    MutationResult Update(VariableMutationBaseline baseline, string newValue);

    MutationResult Delete(VariableMutationBaseline baseline);

    MutationResult Recreate(string name, string value, EnvironmentValueKind kind, bool addToFavourites);

    MutationResult Recreate(VariableScope scope, string name, string value, EnvironmentValueKind kind, bool addToFavourites);
}
