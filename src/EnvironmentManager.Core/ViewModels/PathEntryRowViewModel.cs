/*
 * Wraps one PATH folder entry for list binding. Apply swaps the entry in place so the same row
 * object can be reused, and SetDisplayIndex changes only the shown index.
 */
using EnvironmentManager.Core.Infrastructure;
using EnvironmentManager.Core.Models;

namespace EnvironmentManager.Core.ViewModels;

public sealed class PathEntryRowViewModel : ObservableObject
{
    private int _index;
    private PathFolderEntry _entry;

    public PathEntryRowViewModel(PathFolderEntry entry)
    {
        _entry = entry ?? throw new ArgumentNullException(nameof(entry));
        _index = entry.Index;
    }

    public PathFolderEntry Entry => _entry;

    public int Index
    {
        get => _index;
        private set => SetProperty(ref _index, value);
    }

    public string Folder => Entry.Folder;

    public bool IsDuplicate => Entry.IsDuplicate;

    /// <summary>
    /// Folder and IsDuplicate read through _entry and have no setters, so their notifications are
    /// raised here by hand.
    /// </summary>
    internal void Apply(PathFolderEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        _entry = entry;
        Index = entry.Index;
        OnPropertyChanged(nameof(Folder));
        OnPropertyChanged(nameof(IsDuplicate));
    }

    internal void SetDisplayIndex(int oneBasedIndex) => Index = oneBasedIndex;
}
