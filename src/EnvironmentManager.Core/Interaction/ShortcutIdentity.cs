namespace EnvironmentManager.Core.Interaction;

/// <summary>The Start Menu shortcut this build owns: its file name (for example "Environment Manager.lnk") and the executable it starts.</summary>
public sealed record ShortcutIdentity(string ShortcutFileName, string TargetExecutablePath);
