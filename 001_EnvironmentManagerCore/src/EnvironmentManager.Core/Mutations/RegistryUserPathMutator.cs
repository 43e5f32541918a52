using EnvironmentManager.Core.Models;
using Microsoft.Win32;
using System.Runtime.Versioning;

namespace EnvironmentManager.Core.Mutations;

public sealed class RegistryUserPathMutator : IUserPathMutator, IPathMutator
{
    public const string PathValueName = "Path";

    public static readonly TimeSpan NotifyTimeout = TimeSpan.FromSeconds(5);

    private readonly Func<RegistryKey?> _openUserKeyWritable;
    private readonly IEnvironmentChangeNotifier _notifier;

    public RegistryUserPathMutator(IEnvironmentChangeNotifier notifier)
        : this(OpenLiveUserKey, notifier)
    {
    }

    public RegistryUserPathMutator(Func<RegistryKey?> openUserKeyWritable, IEnvironmentChangeNotifier notifier)
    {
        _openUserKeyWritable = openUserKeyWritable
                               ?? throw new ArgumentNullException(nameof(openUserKeyWritable));
        _notifier = notifier ?? throw new ArgumentNullException(nameof(notifier));
    }

    private readonly record struct LiveValue(bool Exists, string? Value, EnvironmentValueKind? Kind);

    private static LiveValue ReadLivePath(RegistryKey key)
    {
        foreach (var name in key.GetValueNames())
        {
            if (!string.Equals(name, PathValueName, StringComparison.OrdinalIgnoreCase))
                continue;

            var kind = key.GetValueKind(name);
            if (kind is not (RegistryValueKind.String or RegistryValueKind.ExpandString))
                return new LiveValue(true, string.Empty, EnvironmentValueKind.Unsupported);

            var raw = key.GetValue(name, string.Empty, RegistryValueOptions.DoNotExpandEnvironmentNames);
            var text = raw as string ?? raw?.ToString() ?? string.Empty;
            var expectedKind = kind == RegistryValueKind.ExpandString
                ? EnvironmentValueKind.ExpandString
                : EnvironmentValueKind.String;

            return new LiveValue(true, text, expectedKind);
        }

        return new LiveValue(false, null, null);
    }

    private static RegistryKey? OpenLiveUserKey()
    {
        return Registry.CurrentUser.OpenSubKey("Environment", writable: true);
    }
}
