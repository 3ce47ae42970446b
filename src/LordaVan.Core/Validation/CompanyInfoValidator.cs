/*
 * FluentValidation rules for an Organization: a name is required and limited to 200 characters,
 * while the contact email and employee count are checked only when they hold a value.
 */
namespace LordaVan.Core.Validation;
using FluentValidation;
using LordaVan.Core.Entities;

public sealed class CompanyInfoValidator : AbstractValidator<Organization>
{
    public CompanyInfoValidator()
    {
        RuleFor(x => x.Name)
            .NotEmpty().WithMessage("Organization name is required")
            .MaximumLength(200);

        // A null or empty email skips the format check, which makes the field optional.
        RuleFor(x => x.ContactEmail)
            .EmailAddress().When(x => !string.IsNullOrEmpty(x.ContactEmail))
            .WithMessage("Invalid email address");

        RuleFor(x => x.EmployeeCount)
            .GreaterThanOrEqualTo(1).When(x => x.EmployeeCount > 0)
            .WithMessage("Employee count must be at least 1");
    }
}
