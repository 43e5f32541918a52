namespace EnvironmentManager.Core.Layout;

/// <summary>Stable, human-readable keys for JSON documents. The native UI uses enums and named constants; JSON members use these exact
/// strings.</summary>
public static class UiLayoutKeys
{
    /// <summary>Key for the My Variables section.</summary>
    public const string MyVariables = "myVariables";

    /// <summary>Key for the All Variables section.</summary>
    public const string AllVariables = "allVariables";

    /// <summary>Key for the PATH editor section.</summary>
    public const string PathEditor = "pathEditor";
}
