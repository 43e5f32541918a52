using System.IO;
using EnvironmentManager.Core.Interaction;
using Microsoft.Win32;

namespace EnvironmentManager.Interaction;

/// <summary>
/// The only place the WPF folder-browser dialog is created. The ViewModel never sees it.
/// </summary>
public sealed class WpfFolderBrowser : IFolderBrowser
{
    public bool TryPickFolder(string initialPath, out string? selectedPath)
    {
        var dialog = new OpenFolderDialog
        {
            Title = "Select a folder to add to PATH",
            Multiselect = false
        };

        // OpenFolderDialog seeds its tree from InitialDirectory, which must be an existing directory.
        if (!string.IsNullOrWhiteSpace(initialPath) && Directory.Exists(initialPath))
        {
            dialog.InitialDirectory = initialPath;
        }

        if (dialog.ShowDialog() != true)
        {
            selectedPath = null;
            return false;
        }

        selectedPath = dialog.FolderName;
        return !string.IsNullOrEmpty(selectedPath);
    }
}
