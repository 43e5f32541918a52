namespace EnvironmentManager.Core.Clipboard;

/// <summary>
/// Windows clipboard copy abstraction. This interface plus <see cref="MemoryClipboardService"/>
/// is the seam DevEnvironmentDocument §7.15 requires so a headless automation harness can substitute
/// an in-memory service. Every copy <em>attempt</em> therefore calls the service, including in the
/// sample data mode.
/// </summary>
public interface IClipboardService
{
    /// <summary>Verbatim copy of user-chosen substrings only (ADR 0003); never a secret.</summary>
    ClipboardCopyResult TryCopyText(string text);

    /// <summary>
    /// Reads the clipboard's text for the user-initiated path-editor paste, so a headless test
    /// substitute can replace the system clipboard (DevelopmentPlanNativeWindows.md Native app §2).
    /// </summary>
    ClipboardReadResult TryReadText();
}
