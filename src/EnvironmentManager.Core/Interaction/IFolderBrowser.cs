namespace EnvironmentManager.Core.Interaction;

/// <summary>
/// Native folder selection seam. Returns true with
/// the chosen folder, or false when the user cancels.
/// </summary>
public interface IFolderBrowser
{
    /// <summary>
    /// On false, selectedPath holds no selection; NullFolderBrowser sets it empty.
    /// </summary>
    bool TryPickFolder(string? initialPath, out string selectedPath);
}
