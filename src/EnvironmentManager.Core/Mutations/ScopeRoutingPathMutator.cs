/*
 * Forwards a PATH save to the system mutator when the baseline's scope is System and to the user
 * mutator for any other scope. It throws on a null baseline before choosing either.
 */
using EnvironmentManager.Core.Models;

namespace EnvironmentManager.Core.Mutations;

/// Routes PATH mutations by scope.
public sealed class ScopeRoutingPathMutator : IPathMutator
{
    private readonly IPathMutator _user;
    private readonly IPathMutator _system;

    public ScopeRoutingPathMutator(IPathMutator user, IPathMutator system)
    {
        _user = user ?? throw new ArgumentNullException(nameof(user));
        _system = system ?? throw new ArgumentNullException(nameof(system));
    }

    public MutationResult Set(PathMutationBaseline baseline, string newRawText)
    {
        ArgumentNullException.ThrowIfNull(baseline);
        var target = baseline.Scope == VariableScope.System ? _system : _user;
        return target.Set(baseline, newRawText);
    }
}
