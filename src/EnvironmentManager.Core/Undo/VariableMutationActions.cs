/*
 * Provides undoable update and delete actions for one environment variable, replaying each change
 * through an IEnvironmentVariableMutator. Each step builds a VariableMutationBaseline describing
 * the state the previous step should have left. That is the same baseline type
 * MutationConflictCheck.Evaluate compares against a live reading. Favourite metadata is adjusted
 * only after the mutator reports success.
 */
using EnvironmentManager.Core.Metadata;
using EnvironmentManager.Core.Models;
using EnvironmentManager.Core.Mutations;

namespace EnvironmentManager.Core.Undo;

/// <summary>
/// A value-inverse variable action. Build one per undoable change;
/// invoke <see cref="Undo"/> or <see cref="Redo"/>, read <see cref="Description"/>
/// for the trigger label and the returned <see cref="MutationResult"/> for
/// success/failure.
/// </summary>
public sealed class VariableUpdatedAction : IUndoableAction
{
    private readonly IEnvironmentVariableMutator _mutator;
    /// <summary>
    /// Optional; when null, favourite state is left untouched on undo and redo.
    /// </summary>
    private readonly IUiMetadataStore? _metadata;
    private readonly string _name;
    private readonly VariableScope _scope;
    private readonly string _oldValue;
    private readonly EnvironmentValueKind _oldKind;
    private readonly string _newValue;
    private readonly EnvironmentValueKind _newKind;
    private readonly bool _oldFavourite;
    private readonly bool _newFavourite;

    /// <summary>
    /// The favourite flags default to true, so a caller that passes a metadata store but no flags
    /// marks the variable as a favourite on both undo and redo.
    /// </summary>
    public VariableUpdatedAction(
        IEnvironmentVariableMutator mutator,
        string name,
        string oldValue,
        EnvironmentValueKind oldKind,
        string newValue,
        EnvironmentValueKind newKind,
        VariableScope scope = VariableScope.User,
        IUiMetadataStore? metadata = null,
        bool oldFavourite = true,
        bool newFavourite = true)
    {
        _mutator = mutator ?? throw new ArgumentNullException(nameof(mutator));
        _metadata = metadata;
        _name = name;
        _scope = scope;
        _oldValue = oldValue;
        _oldKind = oldKind;
        _newValue = newValue;
        _newKind = newKind;
        _oldFavourite = oldFavourite;
        _newFavourite = newFavourite;
    }

    public string Description => $"Update '{_name}'";

    public MutationResult Undo()
    {
        // Undo expects the variable to exist with the new value and kind. Update receives only a
        // value, so _oldKind is used only by the Redo baseline.
        var baseline = new VariableMutationBaseline(_name, _scope, true, _newValue, _newKind);
        var result = _mutator.Update(baseline, _oldValue);
        // On a failed or conflicting update, the favourite metadata stays as it was.
        if (result.PersistenceSucceeded)
        {
            _metadata?.SetFavourite(new VariableKey(_scope, _name), _oldFavourite);
        }

        return result;
    }

    public MutationResult Redo()
    {
        // This mirrors Undo: the old value and old kind are expected to be live before the new
        // value is written back.
        var baseline = new VariableMutationBaseline(_name, _scope, true, _oldValue, _oldKind);
        var result = _mutator.Update(baseline, _newValue);
        if (result.PersistenceSucceeded)
        {
            _metadata?.SetFavourite(new VariableKey(_scope, _name), _newFavourite);
        }

        return result;
    }
}

/// <summary>
/// Undoes a delete by recreating the variable with its captured value, kind and favourite state,
/// and redoes it by deleting the variable again.
/// </summary>
public sealed class VariableDeletedAction : IUndoableAction
{
    private readonly IEnvironmentVariableMutator _mutator;
    private readonly string _name;
    private readonly VariableScope _scope;
    private readonly string _value;
    private readonly EnvironmentValueKind _kind;
    private readonly bool _wasFavourite;

    public VariableDeletedAction(
        IEnvironmentVariableMutator mutator,
        string name,
        string value,
        EnvironmentValueKind kind,
        VariableScope scope = VariableScope.User,
        bool wasFavourite = false)
    {
        _mutator = mutator ?? throw new ArgumentNullException(nameof(mutator));
        _name = name;
        _scope = scope;
        _value = value;
        _kind = kind;
        _wasFavourite = wasFavourite;
    }

    public string Description => $"Delete '{_name}'";

    // The delete retired the favourite, so the recreate puts it back.
    public MutationResult Undo() => _mutator.Recreate(_scope, _name, _value, _kind, addToFavourites: _wasFavourite);

    public MutationResult Redo()
    {
        // The variable is expected to exist with the captured value and kind, which is the state
        // the Undo recreate should have produced.
        var baseline = new VariableMutationBaseline(_name, _scope, true, _value, _kind);
        return _mutator.Delete(baseline);
    }
}
