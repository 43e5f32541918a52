using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using EnvironmentManager.Core.Models;

namespace EnvironmentManager.Behaviors;

/// <summary>
/// Attached property for focusing a FrameworkElement when an add-panel opens.
/// Watches IsVisible changes and focuses the element when it becomes visible
/// and the kind matches an "add" mode.
/// </summary>
public static class FocusWhen
{
    public static readonly DependencyProperty KindProperty =
        DependencyProperty.RegisterAttached(
            "Kind",
            typeof(EntryPanelKind),
            typeof(FocusWhen),
            new PropertyMetadata(EntryPanelKind.Closed, OnKindChanged));

    public static EntryPanelKind GetKind(DependencyObject obj) =>
        (EntryPanelKind)obj.GetValue(KindProperty);

    public static void SetKind(DependencyObject obj, EntryPanelKind value) =>
        obj.SetValue(KindProperty, value);

    private static void OnKindChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement element)
        {
            return;
        }

        if (e.NewValue is not EntryPanelKind kind || !IsAddKind(kind))
        {
            return;
        }

        // A Focus() call issued during a layout pass can be a silent no-op, so defer the
        // focus attempt through the dispatcher past the current layout pass.
        element.Dispatcher.BeginInvoke(
            DispatcherPriority.Loaded,
            new Action(() => TryFocus(null, default)));

        element.Dispatcher.BeginInvoke(
            DispatcherPriority.Input,
            new Action(() => TryFocus(null, default)));

        // If the element is not visible yet, complete focus once it is rendered.
        if (!element.IsVisible)
        {
            element.IsVisibleChanged += TryFocus;
        }

        void TryFocus(object? sender, DependencyPropertyChangedEventArgs args)
        {
            if (!IsAddKind(GetKind(element)))
            {
                element.IsVisibleChanged -= TryFocus;
                return;
            }

            if (!element.IsVisible || !element.IsEnabled)
            {
                return;
            }

            element.IsVisibleChanged -= TryFocus;
            element.Focus();
            Keyboard.Focus(element);
        }
    }

    private static bool IsAddKind(EntryPanelKind kind) =>
        kind is EntryPanelKind.AddVariable or EntryPanelKind.AddApiToken;
}
