namespace EnvironmentManager.Core.Models;

/// <summary>Windows environment scopes managed by this application.</summary>
public enum VariableScope
{
    /// <summary>
    /// Metadata stores scopes by member name, so renaming a member orphans saved entries.
    /// </summary>
    User,
    System,
}
