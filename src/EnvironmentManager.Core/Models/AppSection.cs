namespace EnvironmentManager.Core.Models;

/// <summary>Top-level workflow areas of the window.</summary>
public enum AppSection
{
    /// <summary>
    /// Underlying values follow declaration order, starting at 0 here.
    /// </summary>
    MyVariables,
    AllVariables,
    PathEditor,
    Settings,
}
