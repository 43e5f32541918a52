using EnvironmentManager.Core.Models;
using Microsoft.Win32;

namespace EnvironmentManager.Core.Mutations;

public sealed class RegistrySystemPathMutator : ISystemPathMutator, IPathMutator
{
    public const string PathValueName = "Path";

    public static readonly TimeSpan NotifyTimeout = TimeSpan.FromSeconds(5);

    private readonly Func<RegistryKey?> _openSystemKeyWritable;
    private readonly IEnvironmentChangeNotifier _notifier;

    public RegistrySystemPathMutator(IEnvironmentChangeNotifier notifier)
        : this(OpenLiveSystemKey, notifier)
    {
    }

    public RegistrySystemPathMutator(
        Func<RegistryKey?> openSystemKeyWritable,
        IEnvironmentChangeNotifier notifier)
    {
        _openSystemKeyWritable = openSystemKeyWritable ?? throw new ArgumentNullException(nameof(openSystemKeyWritable));
        _notifier = notifier ?? throw new ArgumentNullException(nameof(notifier));
    }

    private readonly record struct LiveValue(bool Exists, string? Value, EnvironmentValueKind? Kind);

    private static LiveValue ReadLivePath(RegistryKey key)
    {
        foreach (var name in key.GetValueNames())
        {
            if (!string.Equals(name, PathValueName, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var kind = key.GetValueKind(name);
            if (kind is not (RegistryValueKind.String or RegistryValueKind.ExpandString))
            {
                return new LiveValue(true, string.Empty, EnvironmentValueKind.Unsupported);
            }

            var raw = key.GetValue(name, string.Empty, RegistryValueOptions.DoNotExpandEnvironmentNames);
            var value = raw as string ?? raw?.ToString() ?? string.Empty;
            return new LiveValue(
                true,
                value,
                kind == RegistryValueKind.ExpandString ? EnvironmentValueKind.ExpandString : EnvironmentValueKind.String);
        }

        return new LiveValue(false, null, null);
    }

    private static RegistryKey? OpenLiveSystemKey() =>
        Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment", writable: true);
}
