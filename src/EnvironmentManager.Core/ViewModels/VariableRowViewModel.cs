/*
 * Presents one environment variable as a list row. Favourite and masking flags start from the
 * record and are written to the metadata store when toggled. Reveal is transient and never stored.
 * DisplayValue combines the unsupported flag, masking and reveal to decide what text the row
 * shows.
 */
using System;
using EnvironmentManager.Core.Infrastructure;
using EnvironmentManager.Core.Metadata;
using EnvironmentManager.Core.Models;

namespace EnvironmentManager.Core.ViewModels;

public sealed class VariableRowViewModel : ObservableObject
{
    private readonly IUiMetadataStore _metadata;
    private readonly Action<string> _reportStatus;
    private bool _isRevealed;
    private bool _isFavourite;
    private bool _isMasked;

    public VariableRowViewModel(EnvironmentVariableRecord record, IUiMetadataStore metadata, Action<string> reportStatus)
    {
        Record = record ?? throw new ArgumentNullException(nameof(record));
        _metadata = metadata ?? throw new ArgumentNullException(nameof(metadata));
        _reportStatus = reportStatus ?? throw new ArgumentNullException(nameof(reportStatus));
        // These local flags stay in step with the store because only the toggles below change
        // them, and each writes the store first.
        _isFavourite = record.IsFavourite;
        _isMasked = record.SuggestMasking;
        // Reveal is enabled only while the value is masked.
        ToggleRevealCommand = new RelayCommand(ToggleReveal, () => IsMasked);
        ToggleFavouriteCommand = new RelayCommand(ToggleFavourite);
        ToggleMaskOverrideCommand = new RelayCommand(ToggleMaskOverride);
    }

    public EnvironmentVariableRecord Record { get; }

    public string Name => Record.Name;

    public VariableScope Scope => Record.Scope;

    /// <summary>
    /// Any scope other than User is labelled System.
    /// </summary>
    public string ScopeLabel => Scope == VariableScope.User ? "User" : "System";

    public bool IsFavourite
    {
        get => _isFavourite;
        private set
        {
            if (SetProperty(ref _isFavourite, value))
                OnPropertyChanged(nameof(FavouriteGlyph));
        }
    }

    public string FavouriteGlyph => IsFavourite ? "★" : "☆";

    public bool IsMasked
    {
        get => _isMasked;
        private set
        {
            if (SetProperty(ref _isMasked, value))
            {
                OnPropertyChanged(nameof(DisplayValue));
                ToggleRevealCommand.RaiseCanExecuteChanged();
                // Turning masking off also resets reveal. Otherwise, re-enabling masking would
                // show the value already revealed.
                if (!value) ResetReveal();
            }
        }
    }

    public bool IsRevealed
    {
        get => _isRevealed;
        private set
        {
            if (SetProperty(ref _isRevealed, value))
            {
                OnPropertyChanged(nameof(DisplayValue));
                OnPropertyChanged(nameof(RevealLabel));
            }
        }
    }

    public string RevealLabel => IsRevealed ? "Hide" : "Reveal";

    public string DisplayValue
    {
        get
        {
            if (Record.IsUnsupported)
                return $"(unsupported: {Record.UnsupportedKindLabel})";
            // The unsupported label takes precedence over masking. A masked value shows a fixed
            // bullet string whatever its length.
            return IsMasked && !IsRevealed ? "••••••••" : Record.Value;
        }
    }

    public RelayCommand ToggleRevealCommand { get; }

    public RelayCommand ToggleFavouriteCommand { get; }

    public RelayCommand ToggleMaskOverrideCommand { get; }

    /// <summary>
    /// This is public so callers can re-hide a revealed value without toggling.
    /// </summary>
    public void ResetReveal() => IsRevealed = false;

    private void ToggleReveal() => IsRevealed = !IsRevealed;

    private void ToggleFavourite()
    {
        var next = !IsFavourite;
        // The store is written before the local flag changes. If SetFavourite throws, the row
        // keeps its old state and reports no status.
        _metadata.SetFavourite(Record.Key, next);
        IsFavourite = next;
        _reportStatus(next ? $"Favourited {Name}." : $"Removed {Name} from favourites.");
    }

    private void ToggleMaskOverride()
    {
        var next = !IsMasked;
        // The override is persisted first, then applied locally. Turning it off also clears any
        // reveal through the IsMasked setter.
        _metadata.SetMaskingOverride(Record.Key, next);
        IsMasked = next;
        _reportStatus(next ? $"Masking on for {Name}." : $"Masking off for {Name}.");
    }
}
