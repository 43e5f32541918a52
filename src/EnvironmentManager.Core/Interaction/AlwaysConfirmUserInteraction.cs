using EnvironmentManager.Core.Models;

namespace EnvironmentManager.Core.Interaction;

/// <summary>Interaction for hosts without dialogs: every prompt is confirmed and the wait cursor does nothing.</summary>
public sealed class AlwaysConfirmUserInteraction : IUserInteraction
{
    /// <summary>
    /// Every confirmation returns true, so deletes, discards and conflict reloads go ahead unasked.
    /// </summary>
    public bool ConfirmDelete(string name, VariableScope scope) => true;

    public bool ConfirmDeleteMany(IReadOnlyList<(string Name, VariableScope Scope)> variables) => true;

    public bool ConfirmDiscardUnsaved() => true;

    public bool ConfirmReloadOnConflict(string message) => true;

    /// <summary>
    /// One shared no-op instance; disposing it any number of times does nothing.
    /// </summary>
    public IDisposable BeginWaitCursor() => NoWaitCursor.Instance;

    private sealed class NoWaitCursor : IDisposable
    {
        public static NoWaitCursor Instance { get; } = new();

        public void Dispose()
        {
        }
    }
}
