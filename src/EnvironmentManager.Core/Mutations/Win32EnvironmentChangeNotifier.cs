/*
 * Broadcasts a setting-change message naming 'Environment' to all top-level windows, so running
 * programs that listen for it can reload their environment variables. A failure or timeout is
 * reported as false with a message and never as an exception.
 */
using System.Runtime.InteropServices;

namespace EnvironmentManager.Core.Mutations;

public sealed class Win32EnvironmentChangeNotifier : IEnvironmentChangeNotifier
{
    private const uint HWND_BROADCAST = 0xFFFF;
    private const uint WM_SETTINGCHANGE = 0x001A;
    private const uint SMTO_ABORTIFHUNG = 0x0002;

    [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern nint SendMessageTimeout(
        nint hWnd,
        uint msg,
        nuint wParam,
        string lParam,
        uint flags,
        uint timeout,
        out nuint result);

    public bool TryNotify(TimeSpan timeout, out string? errorMessage)
    {
        // Clamped to 1 to 60000 ms before the cast: a 5-second timeout becomes 5000, and
        // TimeSpan.Zero becomes 1.
        var timeoutMs = (uint)Math.Clamp(timeout.TotalMilliseconds, 1, 60_000);

        try
        {
            // SMTO_ABORTIFHUNG lets the call return without waiting on windows that are not
            // responding.
            var sendResult = SendMessageTimeout(
                new nint(HWND_BROADCAST),
                WM_SETTINGCHANGE,
                0,
                "Environment",
                SMTO_ABORTIFHUNG,
                timeoutMs,
                out _);

            // A zero return means the call failed or timed out.
            if (sendResult == nint.Zero)
            {
                errorMessage = "Environment-change notification timed out or failed. The variable was saved; restart open apps if they do not see it.";
                return false;
            }

            errorMessage = null;
            return true;
        }
        catch (Exception ex)
        {
            // Any exception from the native call becomes a false result that names only the
            // exception type.
            errorMessage = $"Environment-change notification failed ({ex.GetType().Name}). The variable was saved; restart open apps if they do not see it.";
            return false;
        }
    }
}
