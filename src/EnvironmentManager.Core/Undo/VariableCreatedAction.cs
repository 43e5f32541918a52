using System;
using EnvironmentManager.Core.Models;
using EnvironmentManager.Core.Mutations;

namespace EnvironmentManager.Core.Undo;

/// <summary>
/// Undo/redo for a single new variable: "Undo" deletes it, "Redo" recreates it at the
/// same value/kind (idempotent delete→recreate). On Undo the just-created value/kind are
/// captured as an exact baseline, so the delete is refused if the variable changed since.
/// </summary>
public sealed class VariableCreatedAction : IUndoableAction
{
    /// <summary>
    /// value and kind also become Undo's exact baseline, so callers pass what was read back after
    /// the create. Any difference makes the undo delete refuse.
    /// </summary>
    private readonly IEnvironmentVariableMutator _mutator;
    private readonly string _name;
    private readonly VariableScope _scope;
    private readonly string _value;
    private readonly EnvironmentValueKind _kind;
    private readonly bool _addToFavourites;

    public VariableCreatedAction(
        IEnvironmentVariableMutator mutator,
        string name,
        string value,
        EnvironmentValueKind kind,
        bool addToFavourites,
        VariableScope scope = VariableScope.User)
    {
        // Only the mutator is null-checked. Name and value are stored as given.
        _mutator = mutator ?? throw new ArgumentNullException(nameof(mutator));
        _name = name;
        _scope = scope;
        _value = value;
        _kind = kind;
        _addToFavourites = addToFavourites;
    }

    public string Description => $"Create '{_name}'";

    public MutationResult Undo()
    {
        // Capture the just-created value/kind exactly as the baseline, so the delete is
        // refused if the variable changed since it was created.
        var baseline = new VariableMutationBaseline(_name, _scope, true, _value, _kind);
        // The baseline passes true for the existence flag, matching the state the create just
        // produced.
        return _mutator.Delete(baseline);
    }

    public MutationResult Redo()
    {
        // Recreate with the SAME add-to-favourites shape the original create had, so
        // a redo of an undone "create + track" restores the favourite too.
        return _mutator.Recreate(_scope, _name, _value, _kind, _addToFavourites);
    }
}
