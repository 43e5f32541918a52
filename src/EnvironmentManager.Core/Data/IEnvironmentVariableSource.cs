using EnvironmentManager.Core.Models;

namespace EnvironmentManager.Core.Data;

/// <summary>Source of environment variable rows and PATH snapshots shown by the window.</summary>
public interface IEnvironmentVariableSource
{
    bool IsSampleData { get; }

    string DataModeBanner { get; }

    /// <summary>
    /// Nullable, unlike the banner, so callers must handle the absence of a status message.
    /// </summary>
    string? StatusMessage { get; }

    IReadOnlyList<EnvironmentVariableRecord> GetVariables();

    PathSnapshot GetPath(VariableScope scope);

    void Refresh();
}
