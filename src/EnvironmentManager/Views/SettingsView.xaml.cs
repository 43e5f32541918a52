/*
 * Opens the SettingsViewModel's release notes address when its button is clicked, doing nothing
 * without a view model or with a blank address.
 */
using System.Diagnostics;
using System.Windows;
using EnvironmentManager.Core.ViewModels;

namespace EnvironmentManager.Views;

public partial class SettingsView
{
    public SettingsView()
    {
        InitializeComponent();
    }

    private void OnReleaseNotesClick(object sender, RoutedEventArgs e)
    {
        var url = (DataContext as SettingsViewModel)?.ReleaseNotesUrl;
        if (string.IsNullOrWhiteSpace(url))
        {
            return;
        }

        // UseShellExecute lets the shell open the address with its default handler instead of
        // running it as an executable.
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        e.Handled = true;
    }
}
