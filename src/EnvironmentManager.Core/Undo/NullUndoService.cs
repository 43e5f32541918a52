/*
 * Implements an undo service that keeps no history: pushes are dropped, undo and redo return null,
 * and only the shared Instance exists because the constructor is private.
 */
using EnvironmentManager.Core.Mutations;
using System;

namespace EnvironmentManager.Core.Undo;

/// <summary>
/// No-op <see cref="IUndoService"/> — undo never enables.
/// </summary>
public sealed class NullUndoService : IUndoService
{
    private NullUndoService()
    {
    }

    public static NullUndoService Instance { get; } = new();

    public bool CanUndo => false;
    public bool CanRedo => false;
    public string? UndoDescription => null;
    public string? RedoDescription => null;
    /// <summary>
    /// Returns true, matching UndoService with an empty stack, so callers fall back to re-reading
    /// HKCU.
    /// </summary>
    public bool NextUndoRefreshesSource => true;
    public bool NextRedoRefreshesSource => true;
    /// <summary>
    /// Handlers are never stored because this state never changes.
    /// </summary>
    public event EventHandler? StateChanged
    {
        add
        {
        }

        remove
        {
        }
    }
    public void Push(IUndoableAction action)
    {
    }

    public MutationResult? Undo() => null;

    public MutationResult? Redo() => null;

    public void Clear()
    {
    }
}
