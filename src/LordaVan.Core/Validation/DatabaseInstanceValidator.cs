/*
 * FluentValidation rules for an Oracle database instance: a non-empty name of at most 128
 * characters, an edition that is a defined enum value, and a version string of at least two
 * numeric parts.
 */
namespace LordaVan.Core.Validation;
using FluentValidation;
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;

public sealed class DatabaseInstanceValidator : AbstractValidator<OracleDatabaseInstance>
{
    public DatabaseInstanceValidator()
    {
        RuleFor(x => x.InstanceName)
            .NotEmpty().WithMessage("Instance name is required")
            .MaximumLength(128).WithMessage("Instance name too long");

        RuleFor(x => x.Edition)
            .IsInEnum().WithMessage("Invalid Oracle edition");

        RuleFor(x => x.Version)
            .NotEmpty().WithMessage("Oracle version is required")
            .Matches(@"^\d+\.\d+").WithMessage("Invalid version format (expected: 19.0.0.0)");
    }
}
