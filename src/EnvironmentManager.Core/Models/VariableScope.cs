namespace EnvironmentManager.Core.Models;

/// <summary>Windows environment scopes managed by this application. Workspaces are intentionally deferred per ADR_0005; <see cref="User"/> and <see cref="System"/> cover the planned stages.</summary>
public enum VariableScope
{
    User,
    System,
}
