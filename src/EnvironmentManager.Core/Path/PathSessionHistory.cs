namespace EnvironmentManager.Core.Path;

/// <summary>
/// Undo/redo stacks of <see cref="PathSessionEdit"/> for one PATH editing session.
/// No-op edits are ignored; pushing a new edit clears the redo stack.
/// </summary>
public sealed class PathSessionHistory
{
    private readonly Stack<PathSessionEdit> _undo = new();
    private readonly Stack<PathSessionEdit> _redo = new();

    public event EventHandler? StateChanged;

    public bool CanUndo => _undo.Count > 0;

    public bool CanRedo => _redo.Count > 0;

    public string? UndoDescription => CanUndo ? _undo.Peek().Description : null;

    public string? RedoDescription => CanRedo ? _redo.Peek().Description : null;

    public void Push(PathSessionEdit edit)
    {
        // No-op edits neither clear redo nor raise StateChanged.
        if (edit.IsNoOp)
        {
            return;
        }

        _undo.Push(edit);
        // A new edit starts a new branch, so the old redo entries no longer apply.
        _redo.Clear();
        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Pop the last edit and return its inverse for the caller to apply.</summary>
    public bool TryUndo(out PathSessionEdit inverted)
    {
        if (!CanUndo)
        {
            inverted = default;
            return false;
        }

        var edit = _undo.Pop();
        inverted = edit.Invert();
        // Redo keeps the uninverted edit, so TryRedo hands it back as-is to apply forward.
        _redo.Push(edit);
        StateChanged?.Invoke(this, EventArgs.Empty);
        return true;
    }

    public bool TryRedo(out PathSessionEdit edit)
    {
        if (!CanRedo)
        {
            edit = default;
            return false;
        }

        edit = _redo.Pop();
        _undo.Push(edit);
        StateChanged?.Invoke(this, EventArgs.Empty);
        return true;
    }

    public void Clear()
    {
        // StateChanged is raised only when something was actually removed.
        if (_undo.Count == 0 && _redo.Count == 0)
        {
            return;
        }

        _undo.Clear();
        _redo.Clear();
        StateChanged?.Invoke(this, EventArgs.Empty);
    }
}
