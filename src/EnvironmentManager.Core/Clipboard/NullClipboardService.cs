namespace EnvironmentManager.Core.Clipboard;

/// <summary>
/// No-op clipboard for headless unit tests that never expect a real copy or paste.
/// </summary>
public sealed class NullClipboardService : IClipboardService
{
    /// <summary>
    /// Always fails, so code under test takes its failure path instead of getting a silent success.
    /// </summary>
    public ClipboardCopyResult TryCopyText(string text) =>
        ClipboardCopyResult.Failure("Clipboard is not available in this test host.");

    public ClipboardReadResult TryReadText() =>
        ClipboardReadResult.Failure("Clipboard is not available in this test host.");
}
