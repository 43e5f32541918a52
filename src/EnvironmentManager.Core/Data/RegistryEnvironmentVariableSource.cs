/*
 * Takes a read-only snapshot of User and System environment variables from the registry and serves
 * the window from it. The constructor and each Refresh open each scope's key through a replaceable
 * opener function and turn every value into a record. The records are sorted and then replace the
 * snapshot whole. GetVariables and GetPath read only that snapshot, so nothing touches the
 * registry between refreshes. Favourite and masking flags come from the metadata store for each
 * record. A scope that cannot be opened or read adds a line to StatusMessage and does not throw.
 */
using System.Security;
using EnvironmentManager.Core.Metadata;
using EnvironmentManager.Core.Models;
using EnvironmentManager.Core.Path;
using Microsoft.Win32;

namespace EnvironmentManager.Core.Data;

/// <summary>Reads User and System environment variables from the registry hives Windows uses for them (read-only snapshot).</summary>
public sealed class RegistryEnvironmentVariableSource : IEnvironmentVariableSource
{
    /// <summary>
    /// Subkey relative to HKEY_CURRENT_USER.
    /// </summary>
    public const string UserEnvironmentSubKey = "Environment";

    /// <summary>
    /// Subkey relative to HKEY_LOCAL_MACHINE.
    /// </summary>
    public const string SystemEnvironmentSubKey =
        @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";

    public const string ReadOnlyBanner =
        "Live Windows environment (read-only). Stage 2 does not save changes.";

    public const string UserVariablesBanner =
        "Live Windows environment. User variables can be saved. PATH and system edits stay disabled.";

    /// <summary>User variables and User Path editable.</summary>
    public const string UserVariablesAndPathBanner =
        "Live Windows environment. User variables and User PATH can be saved. System edits stay disabled.";

    public const string StandardBanner =
        "";

    /// <summary>Administrator editor launch: both scopes are editable.</summary>
    public const string AdminEditorBanner =
        "Administrator editor (elevated). User and system variables and PATH can be edited. No values were passed on the command line.";

    private readonly IUiMetadataStore _metadata;
    /// <summary>
    /// Opens the key for a scope. A null result is reported as a failure for that scope, and any
    /// key it returns is disposed after reading.
    /// </summary>
    private readonly Func<VariableScope, RegistryKey?> _openScopeKey;
    private readonly string _dataModeBanner;
    private string? _statusMessage;
    /// <summary>
    /// Starts empty and is replaced whole by each Refresh, never changed in place.
    /// </summary>
    private IReadOnlyList<EnvironmentVariableRecord> _variables = [];

    public RegistryEnvironmentVariableSource(IUiMetadataStore metadata)
        : this(metadata, OpenDefaultScopeKey, ReadOnlyBanner) { }

    public RegistryEnvironmentVariableSource(IUiMetadataStore metadata, string dataModeBanner)
        : this(metadata, OpenDefaultScopeKey, dataModeBanner) { }

    /// <summary>
    /// A null banner falls back to ReadOnlyBanner. Refresh runs here, so the opener must already
    /// work when the constructor is called, and an unhandled exception from it escapes the
    /// constructor.
    /// </summary>
    public RegistryEnvironmentVariableSource(
        IUiMetadataStore metadata,
        Func<VariableScope, RegistryKey?> openScopeKey,
        string? dataModeBanner = null)
    {
        _metadata = metadata ?? throw new ArgumentNullException(nameof(metadata));
        _openScopeKey = openScopeKey ?? throw new ArgumentNullException(nameof(openScopeKey));
        _dataModeBanner = dataModeBanner ?? ReadOnlyBanner;
        Refresh();
    }

    public bool IsSampleData => false;

    public string DataModeBanner => _dataModeBanner;

    public string? StatusMessage => _statusMessage;

    public IReadOnlyList<EnvironmentVariableRecord> GetVariables() => _variables;

    public PathSnapshot GetPath(VariableScope scope)
    {
        // Matches "Path" ignoring case and skips unsupported records, so a PATH stored as a
        // non-string registry type is treated as absent.
        var record = _variables.FirstOrDefault(r =>
            r.Scope == scope
            && string.Equals(r.Name, "Path", StringComparison.OrdinalIgnoreCase)
            && !r.IsUnsupported);

        // With no usable record, empty text is parsed with exists: false and no value kind.
        return record is null
            ? PathRawParser.Parse(scope, string.Empty, exists: false, kind: null)
            : PathRawParser.Parse(scope, record.Value, exists: true, record.ValueKind);
    }

    public void Refresh()
    {
        var records = new List<EnvironmentVariableRecord>();
        var failures = new List<string>();

        // User is read before System. A failure in one scope still lets the other scope load.
        LoadScope(VariableScope.User, records, failures);
        LoadScope(VariableScope.System, records, failures);

        // Sorts by scope enum order, so User comes before System, then by name ignoring case.
        // ToArray makes a new array, so lists returned earlier are not changed.
        _variables = records
            .OrderBy(r => r.Scope)
            .ThenBy(r => r.Name, StringComparer.OrdinalIgnoreCase)
            .ToArray();
        // One sentence per failed scope, joined with spaces. The value is null only when both
        // scopes were read.
        _statusMessage = failures.Count == 0 ? null : string.Join(" ", failures);
    }

    private void LoadScope(VariableScope scope, List<EnvironmentVariableRecord> records, List<string> failures)
    {
        RegistryKey? key = null;
        try
        {
            key = _openScopeKey(scope);
            if (key is null)
            {
                failures.Add($"{scope} variables could not be opened.");
                return;
            }

            foreach (var name in key.GetValueNames())
                records.Add(ReadRecord(key, name, scope));
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or SecurityException or IOException)
        {
            failures.Add($"{scope} variables could not be read ({ex.GetType().Name}).");
        }
        finally
        {
            // Disposes the key on every path, including after a caught exception.
            key?.Dispose();
        }
    }

    private EnvironmentVariableRecord ReadRecord(RegistryKey key, string name, VariableScope scope)
    {
        var registryKind = key.GetValueKind(name);
        var variableKey = new VariableKey(scope, name);
        // The name alone gives the heuristic, and the metadata store may override it with a stored
        // reveal or mask choice.
        var heuristicMask = MaskingHeuristics.SuggestsMasking(name);
        var mask = _metadata.IsMasked(variableKey, heuristicMask);
        var favourite = _metadata.IsFavourite(variableKey);

        if (registryKind is RegistryValueKind.String or RegistryValueKind.ExpandString)
        {
            // DoNotExpandEnvironmentNames keeps references such as %USERPROFILE% as stored text. A
            // value that vanished after being listed reads as the empty default.
            var raw = key.GetValue(name, string.Empty, RegistryValueOptions.DoNotExpandEnvironmentNames);
            var text = raw switch
            {
                string s => s,
                null => string.Empty,
                _ => raw.ToString() ?? string.Empty,
            };

            var kind = registryKind == RegistryValueKind.ExpandString
                ? EnvironmentValueKind.ExpandString
                : EnvironmentValueKind.String;

            return new EnvironmentVariableRecord(
                name,
                text,
                scope,
                kind,
                isFavourite: favourite,
                isMasked: mask,
                unsupportedReason: null);
        }

        // Any other registry kind, for example DWord or MultiString, becomes Unsupported with an
        // empty value. The registry kind name, such as "DWord", becomes the reason.
        return new EnvironmentVariableRecord(
            name,
            string.Empty,
            scope,
            EnvironmentValueKind.Unsupported,
            isFavourite: favourite,
            isMasked: mask,
            unsupportedReason: registryKind.ToString());
    }

    /// <summary>
    /// Both keys open read-only. A missing key gives null from OpenSubKey, which becomes the "could
    /// not be opened" message.
    /// </summary>
    private static RegistryKey? OpenDefaultScopeKey(VariableScope scope)
    {
        return scope switch
        {
            VariableScope.User => Registry.CurrentUser.OpenSubKey(UserEnvironmentSubKey, writable: false),
            VariableScope.System => Registry.LocalMachine.OpenSubKey(SystemEnvironmentSubKey, writable: false),
            _ => throw new ArgumentOutOfRangeException(nameof(scope)),
        };
    }
}
