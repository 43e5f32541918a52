/*
 * Holds the name and value rules shared by the mutators, plus a small result type that carries
 * either a blocking error or an allowing warning. ValidateCreate and ValidateUpdate combine the
 * single-purpose checks in a fixed order and stop at the first error. The mutators also call
 * ValidateName, ValidateValueLength and IsPathName directly.
 */
namespace EnvironmentManager.Core.Mutations;

public static class VariableValidation
{
    /// <summary>
    /// A name of 257 characters is rejected, while 256 passes.
    /// </summary>
    public const int MaxNameLength = 256;

    /// Conservative cap so a single value cannot exhaust the 32K process environment block.
    public const int MaxValueLength = 32766;

    /// <summary>
    /// Checks run in the order name, PATH, duplicate, length, and the first failure wins, so an
    /// invalid name is reported even if it also duplicates another. Duplicates are compared
    /// case-insensitively.
    /// </summary>
    public static VariableValidationResult ValidateCreate(
        string name,
        string value,
        IEnumerable<string> existingUserNames)
    {
        var nameError = ValidateName(name);
        if (nameError is not null)
            return VariableValidationResult.Block(nameError);

        if (IsPathName(name))
            return VariableValidationResult.Block("PATH cannot be edited here. Use the PATH editor.");

        if (existingUserNames.Any(existing =>
                string.Equals(existing, name, StringComparison.OrdinalIgnoreCase)))
        {
            return VariableValidationResult.Block($"A user variable named '{name.Trim()}' already exists.");
        }

        var lengthError = ValidateValueLength(value);
        if (lengthError is not null)
            return VariableValidationResult.Block(lengthError);

        return VariableValidationResult.Allow(WhitespaceWarning(value));
    }

    /// <summary>
    /// Checks only PATH and length, not the name format.
    /// </summary>
    public static VariableValidationResult ValidateUpdate(string name, string value)
    {
        if (IsPathName(name))
            return VariableValidationResult.Block("PATH cannot be edited here. Use the PATH editor.");

        var lengthError = ValidateValueLength(value);
        if (lengthError is not null)
            return VariableValidationResult.Block(lengthError);

        return VariableValidationResult.Allow(WhitespaceWarning(value));
    }

    /// <summary>
    /// Trims and ignores case, so ' path ' counts as PATH; a null name returns false.
    /// </summary>
    public static bool IsPathName(string name)
    {
        return string.Equals(name?.Trim(), "Path", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Checks run in order and return the first message. 'Path' passes all of them, which is why
    /// callers test IsPathName separately; names with hyphens or non-ASCII letters such as 'é' fail
    /// the last check.
    /// </summary>
    public static string? ValidateName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return "Variable name is required.";

        if (name != name.Trim())
            return "Variable name cannot start or end with whitespace.";

        if (name.Length > MaxNameLength)
            return $"Variable name cannot exceed {MaxNameLength} characters.";

        if (name.Contains('=', StringComparison.Ordinal))
            return "Variable name cannot contain '='.";

        // Keep the editor to ordinary variable identifiers. PATH-only 'Path' uses a dedicated editor.
        foreach (var ch in name)
        {
            if (!char.IsAsciiLetterOrDigit(ch) && ch != '_')
                return "Variable name may only contain letters, digits and underscores.";
        }

        return null;
    }

    /// <summary>
    /// A null value counts as empty; 32766 characters pass and 32767 fail.
    /// </summary>
    public static string? ValidateValueLength(string value)
    {
        value ??= string.Empty;
        if (value.Length > MaxValueLength)
            return $"Variable value cannot exceed {MaxValueLength} characters.";

        return null;
    }

    /// <summary>
    /// Only the first and last characters are checked, so 'a b' gets no warning while ' ab' does;
    /// the warning never blocks saving.
    /// </summary>
    public static string? WhitespaceWarning(string value)
    {
        value ??= string.Empty;
        if (value.Length == 0)
            return null;

        if (char.IsWhiteSpace(value[0]) || char.IsWhiteSpace(value[^1]))
            return "Value has leading or trailing whitespace. It will be saved exactly as entered.";

        return null;
    }
}

/// <summary>
/// Can only be built through Allow or Block, so CanProceed false always comes with a non-null
/// ErrorMessage and a null warning.
/// </summary>
public sealed class VariableValidationResult
{
    private VariableValidationResult(bool canProceed, string? errorMessage, string? warningMessage)
    {
        CanProceed = canProceed;
        ErrorMessage = errorMessage;
        WarningMessage = warningMessage;
    }

    public bool CanProceed { get; }

    public string? ErrorMessage { get; }

    public string? WarningMessage { get; }

    public static VariableValidationResult Allow(string? warning)
    {
        return new VariableValidationResult(true, null, warning);
    }

    public static VariableValidationResult Block(string error)
    {
        return new VariableValidationResult(false, error, null);
    }
}
