namespace EnvironmentManager.Core.Mutations;

/// <summary>Bounded "environment values changed" notification. Processes launched before the change linger with
/// stale values until they explicitly query environment variables again; the notification informs only processes that listen. It is reported as separate state
/// and never as a Windows write failure.</summary>
public interface IEnvironmentChangeNotifier
{
    /// <summary>Broadcasts the environment-change notification, waiting at most <paramref name="timeout"/>. Returns false with a bounded message when the broadcast
    /// cannot be delivered; the caller keeps the durable write result and surfaces the unnotified state separately.</summary>
    bool TryNotify(TimeSpan timeout, out string? errorMessage);
}
