/*
 * Checks a license entitlement with FluentValidation rules on name, quantity, metric, price and
 * support expiry; each chain adds its own message for every check that fails.
 */
using FluentValidation;
using LordaVan.Core.Entities;

namespace LordaVan.Core.Validation;

/// <summary>
/// Validates license entitlements against Oracle licensing rules.
/// </summary>
public sealed class EntitlementValidator : AbstractValidator<LicenseEntitlement>
{
    public EntitlementValidator()
    {
        RuleFor(x => x.ProductName)
            .NotEmpty().WithMessage("Product name is required")
            .MaximumLength(200).WithMessage("Product name too long");

        // The accepted range is 1 to 10,000: 0 fails the first check and 10,001 fails the second.
        RuleFor(x => x.Quantity)
            .GreaterThan(0).WithMessage("Quantity must be positive")
            .LessThanOrEqualTo(10000).WithMessage("Quantity exceeds maximum (10,000)");

        RuleFor(x => x.MetricType)
            .IsInEnum().WithMessage("Invalid license metric type");

        // A price of 0 passes; only negative values or values over 500,000 fail.
        RuleFor(x => x.UnitPrice)
            .GreaterThanOrEqualTo(0).WithMessage("Unit price cannot be negative")
            .LessThanOrEqualTo(500000).WithMessage("Unit price exceeds Oracle maximum");

        // The When guard covers the whole chain, so a null expiry is never checked.
        RuleFor(x => x.SupportExpiry)
            .GreaterThan(new DateTime(2000, 1, 1))
            .When(x => x.SupportExpiry.HasValue)
            .WithMessage("Support expiry date is invalid");
    }
}
