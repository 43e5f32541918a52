/*
 * Wraps the WPF clipboard so that copying and reading return success or failure results instead of
 * throwing. Only clipboard-access, thread-state and argument exceptions become failures; any other
 * exception still reaches the caller. Failure messages carry only the exception's type name, never
 * its message or the text.
 */
using EnvironmentManager.Core.Clipboard;

namespace EnvironmentManager.Clipboard;

/// <summary>
/// Copies environment-variable values to the Windows clipboard. Kept out of the
/// ViewModel so it stays headless and testable.
/// </summary>
public sealed class WpfClipboardService : IClipboardService
{
    public ClipboardCopyResult TryCopyText(string text)
    {
        try
        {
            // A null argument is copied as an empty string instead of being passed to the
            // clipboard.
            System.Windows.Clipboard.SetText(text ?? string.Empty);
            return ClipboardCopyResult.Success();
        }
        catch (Exception ex) when (
            ex is System.Runtime.InteropServices.ExternalException or
                System.Threading.ThreadStateException or
                ArgumentException)
        {
            return ClipboardCopyResult.Failure($"Clipboard copy failed: {ex.GetType().Name}.");
        }
    }

    public ClipboardReadResult TryReadText()
    {
        try
        {
            // A clipboard with no text is still a successful read of an empty string, so callers
            // cannot tell it apart from copied empty text.
            if (!System.Windows.Clipboard.ContainsText())
            {
                return ClipboardReadResult.Success(string.Empty);
            }

            return ClipboardReadResult.Success(System.Windows.Clipboard.GetText());
        }
        catch (Exception ex) when (
            ex is System.Runtime.InteropServices.ExternalException or
                System.Threading.ThreadStateException or
                ArgumentException)
        {
            return ClipboardReadResult.Failure($"Clipboard read failed: {ex.GetType().Name}.");
        }
    }
}
