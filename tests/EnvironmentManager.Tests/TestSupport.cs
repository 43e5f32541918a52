/*
 * Builds isolated worlds for tests: Sandbox gives each test a temp folder and a GUID-named key
 * path under HKEY_CURRENT_USER with User and System subkeys, then composes MainViewModel over them
 * in the standard or administrator configuration. TestInteraction answers every confirmation with
 * one settable value and logs a short tag per prompt, while RecordingThemeApplicator logs each
 * theme applied, so tests can assert what was asked and applied. Both compositions share the
 * Sandbox's Interaction, Clipboard and Theme, and each composition call replaces Metadata and
 * Source with new instances.
 */
using EnvironmentManager.Core.Appearance;
using EnvironmentManager.Core.Clipboard;
using EnvironmentManager.Core.Data;
using EnvironmentManager.Core.Interaction;
using EnvironmentManager.Core.Metadata;
using EnvironmentManager.Core.Models;
using EnvironmentManager.Core.Mutations;
using EnvironmentManager.Core.Undo;
using EnvironmentManager.Core.ViewModels;
using Microsoft.Win32;

namespace EnvironmentManager.Tests;

/// <summary>
/// One test's world: a temp folder and a user and a system environment key of the registry stand-in that
/// belong to this test alone, with MainViewModel composed from the classes its factories use.
/// </summary>
internal sealed class Sandbox : IDisposable
{
    /// <summary>
    /// Set process-wide as WINDOWS_REGISTRY_DIR; Dispose removes this Sandbox's folder beneath it.
    /// </summary>
    private static readonly string RegistryRoot = Path.Combine(Path.GetTempPath(), "environment-manager-tests-registry");

    /// <summary>
    /// A new hyphen-free GUID per Sandbox keeps each test's keys apart from every other test's
    /// variables.
    /// </summary>
    private readonly string _keyName = Guid.NewGuid().ToString("N");

    /// <summary>
    /// The static constructor runs once, before any Sandbox instance opens a key.
    /// </summary>
    static Sandbox() => Environment.SetEnvironmentVariable("WINDOWS_REGISTRY_DIR", RegistryRoot);

    public Sandbox()
    {
        Folder = Directory.CreateTempSubdirectory("environment-manager-tests-").FullName;
    }

    public string Folder { get; }

    public TestInteraction Interaction { get; } = new();

    public MemoryClipboardService Clipboard { get; } = new();

    public RecordingThemeApplicator Theme { get; } = new();

    public IUiMetadataStore Metadata { get; private set; } = null!;

    public IEnvironmentVariableSource Source { get; private set; } = null!;

    /// <summary>
    /// Both scopes sit under HKEY_CURRENT_USER, so System writes need no elevation; the
    /// null-forgiving operator assumes the subkey opens.
    /// </summary>
    public RegistryKey OpenUser(bool writable = true) =>
        Registry.CurrentUser.OpenSubKey($@"Software\EnvironmentManagerTests\{_keyName}\User", writable)!;

    public RegistryKey OpenSystem(bool writable = true) =>
        Registry.CurrentUser.OpenSubKey($@"Software\EnvironmentManagerTests\{_keyName}\System", writable)!;

    public RegistryKey Open(VariableScope scope, bool writable = true) =>
        scope == VariableScope.User ? OpenUser(writable) : OpenSystem(writable);

    public void Set(VariableScope scope, string name, object value, RegistryValueKind kind = RegistryValueKind.String)
    {
        using var key = Open(scope);
        key.SetValue(name, value, kind);
    }

    public string? Read(VariableScope scope, string name)
    {
        using var key = Open(scope, writable: false);
        // DoNotExpandEnvironmentNames keeps %NAME% references in ExpandString values; a missing
        // name or a non-string value such as a DWord gives null.
        return key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames) as string;
    }

    /// <summary>Composes the standard window as CreateStandard does.</summary>
    public MainViewModel Standard(IAdminEditorLauncher? adminLauncher = null)
    {
        // Metadata is kept as JSON in the temp folder, so a second Standard call on the same
        // Sandbox sees favourites and mask overrides set earlier.
        Metadata = new JsonUiMetadataStore(Folder);
        // The source reads through read-only keys, while the mutators open writable keys through
        // their factories.
        Source = new RegistryEnvironmentVariableSource(Metadata, scope => Open(scope, writable: false));
        var notifier = new Win32EnvironmentChangeNotifier();
        return new MainViewModel(
            Source,
            StageCapabilities.Standard,
            Metadata,
            Clipboard,
            new RegistryUserEnvironmentMutator(() => OpenUser(), notifier, Metadata),
            Interaction,
            OpenAppearance(),
            new RegistryUserPathMutator(() => OpenUser(), notifier),
            new UndoService(),
            adminLauncher: adminLauncher);
    }

    /// <summary>Composes the elevated window as CreateAdminEditor does.</summary>
    public MainViewModel AdminEditor()
    {
        // The admin editor keeps metadata in memory, so nothing goes to the JSON file in Folder.
        Metadata = new MemoryUiMetadataStore();
        Source = new RegistryEnvironmentVariableSource(
            Metadata, scope => Open(scope, writable: false), RegistryEnvironmentVariableSource.AdminEditorBanner);
        var notifier = new Win32EnvironmentChangeNotifier();
        // The routing mutators pick the user or system mutator by each change's scope, which lets
        // one window save to both keys.
        var variables = new ScopeRoutingEnvironmentMutator(
            new RegistryUserEnvironmentMutator(() => OpenUser(), notifier, Metadata),
            new RegistrySystemEnvironmentMutator(() => OpenSystem(), notifier, Metadata));
        var path = new ScopeRoutingPathMutator(
            new RegistryUserPathMutator(() => OpenUser(), notifier),
            new RegistrySystemPathMutator(() => OpenSystem(), notifier));
        return new MainViewModel(
            Source,
            StageCapabilities.AdminEditor,
            Metadata,
            Clipboard,
            variables,
            Interaction,
            OpenAppearance(),
            path,
            new UndoService());
    }

    /// <summary>
    /// Each call opens a new session over the same appearance file and the shared Theme recorder.
    /// </summary>
    public AppearanceSession OpenAppearance() => AppearanceSession.Open(new JsonAppearanceStore(Folder), Theme);

    public void Dispose()
    {
        Directory.Delete(Folder, recursive: true);
        var keyFolder = Path.Combine(RegistryRoot, "HKEY_CURRENT_USER", "Software", "EnvironmentManagerTests", _keyName);
        // The key folder may not exist, so its deletion is guarded.
        if (Directory.Exists(keyFolder))
        {
            Directory.Delete(keyFolder, recursive: true);
        }
    }
}

/// <summary>Answers the prompts as the test says and counts them.</summary>
internal sealed class TestInteraction : IUserInteraction
{
    /// <summary>
    /// Defaults to true, so prompts are accepted unless a test sets it false.
    /// </summary>
    public bool Answer { get; set; } = true;

    public List<string> Prompts { get; } = [];

    public bool ConfirmDelete(string name, VariableScope scope) => Ask($"delete {name}");

    public bool ConfirmDeleteMany(IReadOnlyList<(string Name, VariableScope Scope)> variables) =>
        Ask($"delete {variables.Count}");

    public bool ConfirmDiscardUnsaved() => Ask("discard");

    public bool ConfirmReloadOnConflict(string message) => Ask("reload");

    /// <summary>
    /// The stream serves only as a disposable token ending the wait-cursor scope.
    /// </summary>
    public IDisposable BeginWaitCursor() => new MemoryStream();

    private bool Ask(string prompt)
    {
        // Each prompt is logged before answering, so declined prompts appear in Prompts too.
        Prompts.Add(prompt);
        return Answer;
    }
}

internal sealed class RecordingThemeApplicator : IThemeApplicator
{
    public List<ThemeKind> Applied { get; } = [];

    public void Apply(ThemeKind theme) => Applied.Add(theme);
}
