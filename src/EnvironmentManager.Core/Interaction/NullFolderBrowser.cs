namespace EnvironmentManager.Core.Interaction;

/// <summary>Folder browser for hosts without a dialog: it never picks a folder.</summary>
public sealed class NullFolderBrowser : IFolderBrowser
{
    /// <summary>
    /// Private constructor: use the shared Instance, which holds no state.
    /// </summary>
    private NullFolderBrowser()
    {
    }

    public static NullFolderBrowser Instance { get; } = new();

    public bool TryPickFolder(string? initialPath, out string selectedPath)
    {
        selectedPath = string.Empty;
        return false;
    }
}
