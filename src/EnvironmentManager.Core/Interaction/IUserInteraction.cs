using EnvironmentManager.Core.Models;

namespace EnvironmentManager.Core.Interaction;

/// <summary>
/// User-interaction contract for delete prompts, discard prompts, and busy cursors. Every component that asks "delete?", "discard unsaved input?",
/// or "show an hourglass?" goes through this interface — the real window materialises it as a
/// styled modal and an OS wait cursor, the tests materialise it as canned answers.
/// </summary>
public interface IUserInteraction
{
    /// <summary>The masked delete confirmation shown for one stored variable.</summary>
    bool ConfirmDelete(string name, VariableScope scope);

    /// <summary>The multiple-selection delete confirmation.</summary>
    bool ConfirmDeleteMany(IReadOnlyList<(string Name, VariableScope Scope)> variables);

    /// <summary>The discard prompt shown when navigation would lose unsaved editor input. True means discard and navigate.</summary>
    bool ConfirmDiscardUnsaved();

    /// <summary>The "Reload and retry?" confirmation shown when a write hits a concurrent external
    /// change of the same variable: true reloads fresh
    /// external data and retries the save.</summary>
    bool ConfirmReloadOnConflict(string message);

    /// <summary>Starts the busy hourglass until the returned disposable is disposed. Use in a <c>using</c> scope.</summary>
    IDisposable BeginWaitCursor();
}
