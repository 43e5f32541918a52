/*
 * Serves a fixed in-memory list of 11 records, seven User and four System, including one Path
 * record for each scope. IsSampleData is true and StatusMessage is always null. GetPath parses the
 * Path record for a scope with the same parser the registry source uses. Refresh just rebuilds the
 * same list, so the data never changes.
 */
using EnvironmentManager.Core.Models;
using EnvironmentManager.Core.Path;

namespace EnvironmentManager.Core.Data;

/// <summary>Read-only sample data; clearly marked as non-production so live scope semantics always win when real data exists.</summary>
public sealed class SampleEnvironmentVariableSource : IEnvironmentVariableSource
{
    /// <summary>
    /// Replaced by a freshly built list on Refresh.
    /// </summary>
    private IReadOnlyList<EnvironmentVariableRecord> _variables;

    public SampleEnvironmentVariableSource()
    {
        _variables = BuildVariables();
    }

    public bool IsSampleData => true;

    public string DataModeBanner =>
        "Sample data fixture. Not live Windows state.";

    public string? StatusMessage => null;

    public IReadOnlyList<EnvironmentVariableRecord> GetVariables() => _variables;

    public PathSnapshot GetPath(VariableScope scope)
    {
        // First throws when a scope has no Path record. BuildVariables includes one per scope, so
        // both scopes resolve. Unlike the registry source, unsupported records are not filtered
        // out.
        var record = _variables.First(r =>
            r.Scope == scope && string.Equals(r.Name, "Path", StringComparison.OrdinalIgnoreCase));
        return PathRawParser.Parse(scope, record.Value, exists: true, record.ValueKind);
    }

    public void Refresh() => _variables = BuildVariables();

    /// <summary>
    /// Secret-looking names are marked masked directly here instead of going through a metadata
    /// store. Their values are placeholder text.
    /// </summary>
    private static IReadOnlyList<EnvironmentVariableRecord> BuildVariables() =>
    [
        new EnvironmentVariableRecord("OPENAI_API_KEY", "sk-sample-openai-not-real", VariableScope.User,
            isFavourite: true, isMasked: true),
        new EnvironmentVariableRecord("ANTHROPIC_API_KEY", "sk-sample-anthropic-not-real", VariableScope.User,
            isFavourite: true, isMasked: true),
        new EnvironmentVariableRecord("GITHUB_TOKEN", "ghp_sample_token_not_real", VariableScope.User,
            isFavourite: true, isMasked: true),
        new EnvironmentVariableRecord("EDITOR", "code", VariableScope.User, isFavourite: true),
        new EnvironmentVariableRecord("PROJECTS_HOME", "C:\\Projects", VariableScope.User, isFavourite: true),
        new EnvironmentVariableRecord(
            "Path",
            BuildUserPathRaw(),
            VariableScope.User,
            EnvironmentValueKind.ExpandString),
        new EnvironmentVariableRecord("TEMP", "C:\\Users\\Sample\\AppData\\Local\\Temp", VariableScope.User,
            EnvironmentValueKind.ExpandString),
        new EnvironmentVariableRecord("OS", "Windows_NT", VariableScope.System),
        new EnvironmentVariableRecord("ComSpec", "C:\\Windows\\System32\\cmd.exe", VariableScope.System),
        new EnvironmentVariableRecord(
            "Path",
            BuildSystemPathRaw(),
            VariableScope.System,
            EnvironmentValueKind.ExpandString),
        new EnvironmentVariableRecord("NUMBER_OF_PROCESSORS", "16", VariableScope.System),
    ];

    /// <summary>
    /// Five entries with %USERPROFILE% left unexpanded. C:\Tools appears at both position three and
    /// position five, so the user PATH holds a duplicate.
    /// </summary>
    private static string BuildUserPathRaw() =>
        string.Join(
            ";",
            "%USERPROFILE%\\AppData\\Local\\Microsoft\\WindowsApps",
            "%USERPROFILE%\\.dotnet\\tools",
            "C:\\Tools",
            "%USERPROFILE%\\AppData\\Roaming\\npm",
            "C:\\Tools");

    /// <summary>
    /// Three entries, the last ending in a trailing backslash.
    /// </summary>
    private static string BuildSystemPathRaw() =>
        string.Join(
            ";",
            "C:\\Windows\\System32",
            "C:\\Windows",
            "C:\\Windows\\System32\\WindowsPowerShell\\v1.0\\");
}
