namespace EnvironmentManager.Core.Models;

/// <summary>Top-level workflow areas from DevelopmentPlan.md Stage 1.</summary>
public enum AppSection
{
    MyVariables,
    AllVariables,
    PathEditor,
    Settings,
}
