using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EnvironmentManager.Core.Infrastructure;

/// <summary>Base for the view models: raises <see cref="PropertyChanged"/> so the views' bindings follow the state.</summary>
public abstract class ObservableObject : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>Stores <paramref name="value"/> and raises the change. Returns false when the value was already there.</summary>
    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // An equal value returns early without raising, so rewriting an unchanged value never
        // notifies bindings.
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        // The field is set before the event fires, so handlers read the new value.
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
