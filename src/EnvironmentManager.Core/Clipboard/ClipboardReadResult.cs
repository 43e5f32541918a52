namespace EnvironmentManager.Core.Clipboard;

/// <summary>
/// Outcome of a user-initiated clipboard read, used by the clipboard-width path editor's whole-path
/// paste. The
/// clipboard text carries no trust value — callers parse it as editor content, never as an
/// environment write.
/// </summary>
public sealed class ClipboardReadResult
{
    private ClipboardReadResult(bool succeeded, string text, string? errorMessage)
    {
        Succeeded = succeeded;
        Text = text;
        ErrorMessage = errorMessage;
    }

    public bool Succeeded { get; }

    /// <summary>Plain text on success; empty when the clipboard holds no text.</summary>
    public string Text { get; }

    public string? ErrorMessage { get; }

    /// <summary>
    /// Null text becomes empty, so Text is never null on success.
    /// </summary>
    public static ClipboardReadResult Success(string text) => new(true, text ?? string.Empty, null);

    /// <summary>
    /// A failure always has empty Text and a non-blank message, with generic wording when none is
    /// given.
    /// </summary>
    public static ClipboardReadResult Failure(string message) => new(false, string.Empty, string.IsNullOrWhiteSpace(message) ? "Clipboard read failed." : message);
}
