using System.ComponentModel;
using EnvironmentManager.Core.ViewModels;

namespace EnvironmentManager;

/// <summary>The main window: navigation, the four sections, undo and redo, and the status bar.</summary>
public partial class MainWindow
{
    public MainWindow()
    {
        InitializeComponent();
    }

    /// <summary>Unsaved input is confirmed before the window closes; a declined prompt keeps it open.</summary>
    private void OnClosing(object? sender, CancelEventArgs e)
    {
        // Without a MainViewModel there is nothing to confirm, so the window closes.
        if (DataContext is MainViewModel viewModel && !viewModel.ConfirmClose())
        {
            e.Cancel = true;
        }
    }
}
