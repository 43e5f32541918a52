namespace EnvironmentManager.Core.Clipboard;

/// <summary>
/// Windows clipboard copy abstraction. This interface plus <see cref="MemoryClipboardService"/>
/// is the seam that lets a headless automation harness substitute
/// an in-memory service. Every copy <em>attempt</em> therefore calls the service, including in the
/// sample data mode.
/// </summary>
public interface IClipboardService
{
    /// <summary>Verbatim copy of user-chosen substrings only; never a secret.</summary>
    ClipboardCopyResult TryCopyText(string text);

    /// <summary>
    /// Reads the clipboard's text for the user-initiated path-editor paste, so a headless test
    /// substitute can replace the system clipboard.
    /// </summary>
    ClipboardReadResult TryReadText();
}
