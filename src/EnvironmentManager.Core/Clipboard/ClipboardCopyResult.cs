namespace EnvironmentManager.Core.Clipboard;

/// <summary>
/// Outcome of a clipboard copy attempt. Callers must surface <see cref="ErrorMessage"/> via a status
/// label or styled dialog and must not silently swallow the failure.
/// </summary>
public sealed class ClipboardCopyResult
{
    private ClipboardCopyResult(bool succeeded, string? errorMessage)
    {
        Succeeded = succeeded;
        ErrorMessage = errorMessage;
    }

    public bool Succeeded { get; }

    public string? ErrorMessage { get; }

    public static ClipboardCopyResult Success() => new(true, null);

    /// <summary>
    /// A blank message becomes generic text, so a failure always has something to show.
    /// </summary>
    public static ClipboardCopyResult Failure(string message) => new(false, string.IsNullOrWhiteSpace(message) ? "Clipboard copy failed." : message);
}
