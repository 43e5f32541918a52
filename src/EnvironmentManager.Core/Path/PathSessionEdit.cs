namespace EnvironmentManager.Core.Path;

/// <summary>
/// A PATH undo edit holding the raw text before and after the change. Edits are
/// pushed onto <see cref="PathSessionHistory"/>.
/// </summary>
public readonly record struct PathSessionEdit(string BeforeRaw, string AfterRaw)
{
    /// <summary>
    /// Undo applies the inverse, so redo needs only the original edit.
    /// </summary>
    public PathSessionEdit Invert() => new(AfterRaw, BeforeRaw);

    public bool IsNoOp =>
        string.Equals(BeforeRaw, AfterRaw, StringComparison.Ordinal);

    /// <summary>Capture an edit, treating null raw text as empty.</summary>
    public static PathSessionEdit Capture(string? beforeRaw, string? afterRaw) =>
        new(beforeRaw ?? string.Empty, afterRaw ?? string.Empty);

    /// <summary>Label for the next Undo; verb matches the change shape.</summary>
    public string Description
    {
        get
        {
            if (IsNoOp)
            {
                return "PATH edit";
            }

            // Empty segments count because Split keeps them, so "a;b" is 2 and "a;;b" is 3. Empty
            // text counts as 0.
            var before = CountSegments(BeforeRaw);
            var after = CountSegments(AfterRaw);
            if (after < before)
            {
                return "PATH remove";
            }

            if (after > before)
            {
                return "PATH edit";
            }

            // Same count with different text is labelled a move, which includes an in-place
            // rename.
            return "PATH move";
        }
    }

    private static int CountSegments(string? raw) =>
        string.IsNullOrEmpty(raw) ? 0 : raw.Split(';', StringSplitOptions.None).Length;
}
