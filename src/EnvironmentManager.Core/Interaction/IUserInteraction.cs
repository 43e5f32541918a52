using EnvironmentManager.Core.Models;

namespace EnvironmentManager.Core.Interaction;

/// <summary>
/// User-interaction contract for delete prompts, discard prompts, and busy cursors
/// (DevelopmentPlan.md Stage 4 gates 008 and 009; DevEnvironmentDocument §7.9;
/// IMPLEMENTATION_SPEC_NATIVE §13). Every component that asks "delete?", "discard unsaved input?",
/// or "show an hourglass?" goes through this interface — the real window materialises it as a
/// styled modal and an OS wait cursor, the tests materialise it as canned answers.
/// </summary>
public interface IUserInteraction
{
    /// <summary>The masked delete confirmation shown for one stored variable.</summary>
    bool ConfirmDelete(string name, VariableScope scope);

    /// <summary>The multiple-selection delete confirmation (GENERAL_REQUEST_014).</summary>
    bool ConfirmDeleteMany(IReadOnlyList<(string Name, VariableScope Scope)> variables);

    /// <summary>The discard prompt shown when navigation would lose unsaved editor input
    /// (GENERAL_REQUEST_020). True means discard and navigate.</summary>
    bool ConfirmDiscardUnsaved();

    /// <summary>The "Reload and retry?" confirmation shown when a write hits a concurrent external
    /// change of the same variable (DevelopmentPlanNativeWindows.md Stage 7): true reloads fresh
    /// external data and retries the save.</summary>
    bool ConfirmReloadOnConflict(string message);

    /// <summary>Starts the busy hourglass until the returned disposable is disposed
    /// (IMPLEMENTATION_SPEC_NATIVE §13.3). Use in a <c>using</c> scope.</summary>
    IDisposable BeginWaitCursor();
}
