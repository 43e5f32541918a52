/*
 * Defines a fixed set of capability profiles, one per build stage plus one for the elevated
 * editor. Each profile holds six read-only flags and the message to show when an action is
 * unavailable. The private constructor means the six static instances below are the only values
 * that can exist. The later profiles enable more flags than the earlier ones.
 */
namespace EnvironmentManager.Core.Mutations;

/// <summary>
/// What each build stage (and the administrator editor) may change, plus the text
/// shown when a change is unavailable.
/// </summary>
public sealed class StageCapabilities
{
    /// <summary>
    /// Private, so callers choose one of the static profiles; the arguments are positional, so
    /// their order must match the assignments below.
    /// </summary>
    private StageCapabilities(
        bool canPersistVariables,
        bool canPersistSystemVariables,
        bool canMutatePath,
        bool canMutateSystemPath,
        bool canOpenAdministratorEditor,
        bool landsOnSystemScope,
        string unavailableReason)
    {
        CanPersistVariables = canPersistVariables;
        CanPersistSystemVariables = canPersistSystemVariables;
        CanMutatePath = canMutatePath;
        CanMutateSystemPath = canMutateSystemPath;
        CanOpenAdministratorEditor = canOpenAdministratorEditor;
        LandsOnSystemScope = landsOnSystemScope;
        UnavailableReason = unavailableReason;
    }

    public bool CanPersistVariables { get; }

    public bool CanPersistSystemVariables { get; }

    public bool CanMutatePath { get; }

    public bool CanMutateSystemPath { get; }

    public bool CanOpenAdministratorEditor { get; }

    public bool LandsOnSystemScope { get; }

    public string UnavailableReason { get; }

    /// <summary>
    /// The sample-data and read-only profiles have every flag false and differ only in their
    /// message.
    /// </summary>
    public static StageCapabilities SampleData { get; } = new(
        false, false, false, false, false, false,
        "Available in a later stage. This Stage 1 review build uses sample data and does not change Windows.");

    public static StageCapabilities ReadOnly { get; } = new(
        false, false, false, false, false, false,
        "Available in a later stage. Stage 2 is read-only browsing and does not change Windows.");

    public static StageCapabilities UserVariables { get; } = new(
        true, false, false, false, false, false,
        "PATH editing arrives in Stage 4. System changes require the administrator editor in Stage 5.");

    public static StageCapabilities UserVariablesAndPath { get; } = new(
        true, false, true, false, false, false,
        "System changes require the administrator editor in Stage 5.");

    /// <summary>
    /// Standard is the only profile that can open the administrator editor. AdminEditor turns that
    /// flag off and is the only profile with the system flags and LandsOnSystemScope set.
    /// </summary>
    public static StageCapabilities Standard { get; } = new(
        true, false, true, false, true, false,
        "System edits open in the separate administrator editor.");

    public static StageCapabilities AdminEditor { get; } = new(
        true, true, true, true, false, true,
        "This elevated session can edit user and system variables and PATH.");
}
