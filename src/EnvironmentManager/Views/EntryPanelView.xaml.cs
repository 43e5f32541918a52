using System.Windows.Controls;

namespace EnvironmentManager.Views;

/// <summary>
/// Right-side panel for the normalized add/edit variable form.
/// </summary>
public partial class EntryPanelView
{
    /// <summary>
    /// InitializeComponent loads the XAML; named elements are null before it.
    /// </summary>
    public EntryPanelView()
    {
        InitializeComponent();
    }
}
