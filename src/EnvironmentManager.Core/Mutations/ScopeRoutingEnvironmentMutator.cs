/*
 * Sends each variable operation to either the user or the system mutator, chosen from the scope
 * argument or the baseline's scope. The chosen mutator receives the scope-less Create and Recreate
 * overloads, so scope reaches it only through which instance is picked.
 */
using EnvironmentManager.Core.Models;

namespace EnvironmentManager.Core.Mutations;

/// Routes variable mutations by scope to the correct backing mutator.
public sealed class ScopeRoutingEnvironmentMutator : IEnvironmentVariableMutator
{
    private readonly IEnvironmentVariableMutator _user;
    private readonly IEnvironmentVariableMutator _system;

    public ScopeRoutingEnvironmentMutator(IEnvironmentVariableMutator user, IEnvironmentVariableMutator system)
    {
        _user = user ?? throw new ArgumentNullException(nameof(user));
        _system = system ?? throw new ArgumentNullException(nameof(system));
    }

    /// <summary>
    /// Without a scope, creation goes to the user mutator.
    /// </summary>
    public MutationResult Create(string name, string value, bool addToFavourites)
        => Create(VariableScope.User, name, value, addToFavourites);

    public MutationResult Create(VariableScope scope, string name, string value, bool addToFavourites)
        => For(scope).Create(name, value, addToFavourites);

    public MutationResult Update(VariableMutationBaseline baseline, string newValue)
    {
        // A null baseline throws here, before any routing.
        ArgumentNullException.ThrowIfNull(baseline);
        return For(baseline.Scope).Update(baseline, newValue);
    }

    public MutationResult Delete(VariableMutationBaseline baseline)
    {
        ArgumentNullException.ThrowIfNull(baseline);
        return For(baseline.Scope).Delete(baseline);
    }

    /// <summary>
    /// Without a scope, recreation goes to the user mutator.
    /// </summary>
    public MutationResult Recreate(string name, string value, EnvironmentValueKind kind, bool addToFavourites)
        => Recreate(VariableScope.User, name, value, kind, addToFavourites);

    public MutationResult Recreate(
        VariableScope scope,
        string name,
        string value,
        EnvironmentValueKind kind,
        bool addToFavourites)
        => For(scope).Recreate(name, value, kind, addToFavourites);

    /// <summary>
    /// Only System selects the system mutator; every other scope value goes to the user mutator.
    /// </summary>
    private IEnvironmentVariableMutator For(VariableScope scope)
        => scope == VariableScope.System ? _system : _user;
}
