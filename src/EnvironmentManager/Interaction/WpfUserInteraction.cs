/*
 * Shows the delete, discard and reload confirmations as modal Yes/No message boxes, each owned by
 * the active window or else the main window, and returning true only when Yes is picked. It also
 * switches the mouse to a wait cursor and hands back a session whose Dispose restores the cursor
 * override that was in place before.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using EnvironmentManager.Core.Interaction;
using EnvironmentManager.Core.Models;

namespace EnvironmentManager.Interaction;

/// <summary>
/// WPF implementation of UI confirmations and the busy cursor
/// </summary>
public sealed class WpfUserInteraction : IUserInteraction
{
    public bool ConfirmDelete(string name, VariableScope scope)
    {
        var owner = Owner();
        // No is the default button, so pressing Enter keeps the variable. The prompt names the
        // variable and its scope but never its value.
        var result = MessageBox.Show(
            owner,
            $"Delete environment variable '{name}' ({ScopeLabel(scope)} scope)?" + "\n" + "\n" +
            $"The value is not shown here.",
            "Confirm delete",
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning,
            MessageBoxResult.No);
        return result == MessageBoxResult.Yes;
    }

    public bool ConfirmDeleteMany(IReadOnlyList<(string Name, VariableScope Scope)> variables)
    {
        var owner = Owner();
        var body = new System.Text.StringBuilder();
        body.Append("Delete ").Append(variables.Count).Append(" environment variables?");
        body.Append('\n').Append('\n');
        foreach (var (name, scope) in variables)
        {
            // Each variable gets its own bullet line with its scope, so the dialog text grows with
            // the size of the selection.
            body.Append("• ").Append(name).Append(" (").Append(ScopeLabel(scope)).Append(')').Append('\n');
        }
        body.Append('\n').Append("The values are not shown here.");

        var result = MessageBox.Show(
            owner,
            body.ToString(),
            "Confirm delete",
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning,
            MessageBoxResult.No);
        return result == MessageBoxResult.Yes;
    }

    public bool ConfirmDiscardUnsaved()
    {
        var result = MessageBox.Show(
            Owner(),
            "Discard unsaved changes?",
            "Unsaved changes",
            MessageBoxButton.YesNo,
            MessageBoxImage.Question,
            MessageBoxResult.No);
        return result == MessageBoxResult.Yes;
    }

    public bool ConfirmReloadOnConflict(string message)
    {
        var owner = Owner();
        // Unlike the delete prompts, this one defaults to Yes, so pressing Enter reloads.
        var result = MessageBox.Show(
            owner,
            message + "\n" + "\n" + "Reload now?",
            "External change detected",
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning,
            MessageBoxResult.Yes);
        return result == MessageBoxResult.Yes;
    }

    public IDisposable BeginWaitCursor()
    {
        // Let the dispatcher run a render pass so the wait cursor shows before the caller's work starts.
        var previous = Mouse.OverrideCursor;
        Mouse.OverrideCursor = Cursors.Wait;
        Application.Current?.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
        // The prior override, which is null when there was none, is captured so that nested
        // sessions restore each other when disposed in reverse order.
        return new WaitCursorSession(previous);
    }

    /// <summary>
    /// Every scope other than User is labelled System.
    /// </summary>
    private static string ScopeLabel(VariableScope scope) =>
        scope == VariableScope.User ? "User" : "System";

    /// <summary>
    /// Yields null when no Application exists, or when no window is active and there is no main
    /// window.
    /// </summary>
    private static Window? Owner() =>
        Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
            ?? Application.Current?.MainWindow;

    private sealed class WaitCursorSession : IDisposable
    {
        private readonly System.Windows.Input.Cursor? _previous;
        private bool _disposed;

        public WaitCursorSession(System.Windows.Input.Cursor? previous)
        {
            _previous = previous;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // The flag makes a second Dispose a no-op, so a repeated dispose cannot overwrite a
            // cursor that was set later.
            _disposed = true;
            Mouse.OverrideCursor = _previous;
        }
    }
}
