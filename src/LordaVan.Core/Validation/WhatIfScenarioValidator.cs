/*
 * FluentValidation rules for a what-if scenario: a required name of at most 200 characters and a
 * description capped at 2000.
 */
namespace LordaVan.Core.Validation;
using FluentValidation;
using LordaVan.Core.Entities;

public sealed class WhatIfScenarioValidator : AbstractValidator<WhatIfScenario>
{
    public WhatIfScenarioValidator()
    {
        RuleFor(x => x.Name)
            .NotEmpty().WithMessage("Scenario name is required")
            .MaximumLength(200).WithMessage("Scenario name too long");

        // With no NotEmpty rule an empty description passes, and FluentValidation's length rule
        // also accepts null.
        RuleFor(x => x.Description)
            .MaximumLength(2000).WithMessage("Description too long");
    }
}
