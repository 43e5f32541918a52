namespace EnvironmentManager.Core.Clipboard;

/// <summary>
/// In-memory, headless clipboard substitute for automation and fault injection.
/// <see cref="FailNext"/> simulates a
/// clipboard-lock failure for the next copy only.
/// </summary>
public sealed class MemoryClipboardService : IClipboardService
{
    public string? LastCopied { get; private set; }

    /// <summary>Text that <see cref="TryReadText"/> returns (headless stand-in for a clipboard paste).</summary>
    public string? PasteText { get; set; }

    public bool FailNext { get; set; }

    public bool FailNextRead { get; set; }

    public ClipboardCopyResult TryCopyText(string text)
    {
        if (FailNext)
        {
            // The flag clears before returning, so only one copy fails; set it again for each
            // failure to simulate.
            FailNext = false;
            return ClipboardCopyResult.Failure("Clipboard is locked by another application.");
        }

        // A failed copy leaves LastCopied as it was.
        LastCopied = text;
        return ClipboardCopyResult.Success();
    }

    public ClipboardReadResult TryReadText()
    {
        if (FailNextRead)
        {
            FailNextRead = false;
            return ClipboardReadResult.Failure("Clipboard is locked by another application.");
        }

        // Unset PasteText reads as an empty clipboard, not as a failure.
        return ClipboardReadResult.Success(PasteText ?? string.Empty);
    }
}
