namespace EnvironmentManager.Core.Interaction;

/// <summary>Outcome of asking the operating system to start the elevated editor launch.</summary>
public enum AdminLaunchStatus
{
    /// <summary>
    /// The process was started; nothing is known about what it did afterwards.
    /// </summary>
    Started,

    /// <summary>The user declined the Windows consent prompt (the OS reports
    /// <c>ERROR_CANCELLED</c>). Distinct from <see cref="Failed"/> so the window can remain
    /// unchanged and treat it as a normal outcome rather than an error.</summary>
    Cancelled,

    /// <summary>
    /// Any other launch error; the message names the exception type.
    /// </summary>
    Failed,
}

/// <summary>What the launch did, a plain message for the status bar, and the started process's id.</summary>
public sealed record AdminLaunchResult(AdminLaunchStatus Status, string Message, int? ProcessId = null);
