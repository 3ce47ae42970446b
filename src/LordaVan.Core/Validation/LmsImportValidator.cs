/*
 * Validates script files passed as a dictionary mapping file name to content: the set must be
 * non-empty, it must include a version script, and each content must stay under the size limit.
 */
namespace LordaVan.Core.Validation;
using FluentValidation;

public sealed class LmsImportValidator : AbstractValidator<Dictionary<string, string>>
{
    public LmsImportValidator()
    {
        RuleFor(x => x)
            .NotEmpty().WithMessage("No script files provided");

        RuleFor(x => x)
            .Must(HasVersionScript)
            .WithMessage("version.sql is required for Oracle edition detection");

        // String Length counts UTF-16 characters, so the limit is 50,000,000 characters.
        RuleForEach(x => x.Values)
            .Must(v => v.Length < 50_000_000)
            .WithMessage("File content exceeds 50MB limit");
    }

    /// <summary>
    /// Only the names are checked: any key containing "version" in any letter case passes, for
    /// example "VERSION.SQL" or "db_version.txt".
    /// </summary>
    private static bool HasVersionScript(Dictionary<string, string> scripts)
        => scripts.Keys.Any(k => k.Contains("version", StringComparison.OrdinalIgnoreCase));
}
