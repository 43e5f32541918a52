namespace EnvironmentManager.Core.Layout;

/// <summary>The layout facts <see cref="IUiLayoutStore"/> keeps: the list views' column widths.</summary>
public sealed record UiLayout(ColumnWidths ColumnWidths);
