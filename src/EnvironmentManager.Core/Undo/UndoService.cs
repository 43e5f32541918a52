using System;
using System.Collections.Generic;
using EnvironmentManager.Core.Mutations;

namespace EnvironmentManager.Core.Undo;

/// <summary>
/// Undo/redo stacks for the Variables table.
/// A new mutation clears the redo stack (conventional undo/redo).
/// </summary>
public sealed class UndoService : IUndoService
{
    private readonly Stack<IUndoableAction> _undo = new();
    private readonly Stack<IUndoableAction> _redo = new();

    public bool CanUndo => _undo.Count > 0;
    public bool CanRedo => _redo.Count > 0;

    public string? UndoDescription => CanUndo ? _undo.Peek().Description : null;
    public string? RedoDescription => CanRedo ? _redo.Peek().Description : null;

    /// <summary>
    /// With nothing to undo or redo this reports true, so the host's default is to re-read HKCU.
    /// </summary>
    public bool NextUndoRefreshesSource => !CanUndo || _undo.Peek().RefreshSourceOnSuccess;
    public bool NextRedoRefreshesSource => !CanRedo || _redo.Peek().RefreshSourceOnSuccess;

    public event EventHandler? StateChanged;

    public void Push(IUndoableAction action)
    {
        ArgumentNullException.ThrowIfNull(action);
        _undo.Push(action);
        _redo.Clear();
        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Undo the top of the undo stack. On success the action moves to the redo stack.
    /// On failure the stack is left unchanged so the user can retry or inspect.
    /// </summary>
    /// <remarks>
    /// Returns the action's <see cref="MutationResult"/> (after refreshing
    /// <see cref="CanUndo"/>/<see cref="CanRedo"/> flags via the event), or
    /// <see langword="null"/> when there is nothing to undo — so the host can decide
    /// whether to re-read HKCU.
    /// </remarks>
    public MutationResult? Undo()
    {
        if (!CanUndo)
        {
            return null;
        }

        // The action is popped before it runs and pushed back on failure, so stack order is
        // unchanged.
        var action = _undo.Pop();
        var result = action.Undo();
        // Only a persisted result moves the action to the redo stack. A conflict leaves it on top,
        // and the next Undo retries the same action.
        if (result.PersistenceSucceeded)
        {
            _redo.Push(action);
        }
        else
        {
            _undo.Push(action); // restore so the user can retry
        }

        // Raised on failure too, so menu state and descriptions refresh either way.
        StateChanged?.Invoke(this, EventArgs.Empty);
        return result;
    }

    /// <summary>
    /// Redo the top of the redo stack. On success the action moves back to the undo stack.
    /// </summary>
    /// <remarks>See <see cref="Undo"/> for the return contract.</remarks>
    public MutationResult? Redo()
    {
        if (!CanRedo)
        {
            return null;
        }

        var action = _redo.Pop();
        var result = action.Redo();
        if (result.PersistenceSucceeded)
        {
            _undo.Push(action);
        }
        else
        {
            // A failed redo stays on top of the redo stack and the undo stack is not touched.
            _redo.Push(action);
        }

        StateChanged?.Invoke(this, EventArgs.Empty);
        return result;
    }

    /// <summary>
    /// Empties both stacks and notifies, so Undo and Redo are then disabled.
    /// </summary>
    public void Clear()
    {
        _undo.Clear();
        _redo.Clear();
        StateChanged?.Invoke(this, EventArgs.Empty);
    }
}
