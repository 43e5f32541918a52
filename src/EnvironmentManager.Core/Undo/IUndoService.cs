using EnvironmentManager.Core.Mutations;

namespace EnvironmentManager.Core.Undo;

/// <summary>Session undo facade with visible availability for Edit-menu state.
/// <see cref="Undo"/> and <see cref="Redo"/> re-check stored baselines against live data; conflicting
/// actions are not applied.</summary>
public interface IUndoService
{
    /// <summary>True when a completed save action is available to undo.</summary>
    bool CanUndo { get; }

    /// <summary>True when an undone action can still be redone after a fresh read-only baseline check.</summary>
    bool CanRedo { get; }

    /// <summary>Short human description of the next undo action, or <see langword="null"/>.</summary>
    string? UndoDescription { get; }

    /// <summary>Short human description of the next redo action, or <see langword="null"/>.</summary>
    string? RedoDescription { get; }

    /// <summary>True when <see cref="Undo"/> reads the external source before attempting its write; false otherwise.</summary>
    bool NextUndoRefreshesSource { get; }

    /// <summary>True when <see cref="Redo"/> reads the external source before attempting its write; false otherwise.</summary>
    bool NextRedoRefreshesSource { get; }

    /// <summary>Raised after push, clear, undo, or redo completes.</summary>
    event EventHandler? StateChanged;

    /// <summary>
    /// The action's change is expected to be complete already, per CanUndo. UndoService's Push
    /// records it without running it and empties the redo stack.
    /// </summary>
    void Push(IUndoableAction action);

    /// <summary>Reverts the most recent completed action that still matches live data.</summary>
    MutationResult Undo();

    /// <summary>Reapplies the most recent undone action after a fresh baseline check.</summary>
    MutationResult Redo();

    /// <summary>Discards both stacks.</summary>
    void Clear();
}
