namespace EnvironmentManager.Services;

/// <summary>
/// Minimal logging abstraction for diagnostics.
/// </summary>
public interface IAppLogger
{
    /// <summary>
    /// Logs an informational message.
    /// </summary>
    void LogInformation(string message);

    /// <summary>
    /// Logs a warning.
    /// </summary>
    void LogWarning(string message);

    /// <summary>
    /// Logs an error together with its exception.
    /// </summary>
    void LogError(Exception exception, string message);
}
