/*
 * Checks a discovered host's name, core and socket counts, core factor and, for VMware soft
 * partitioning, the VMware host core count; each failed check yields its own message.
 */
using FluentValidation;
using LordaVan.Core.Entities;

namespace LordaVan.Core.Validation;

/// <summary>
/// Validates discovered host inventory against Oracle licensing rules.
/// Oracle requires accurate core counts for Processor-based licensing.
/// </summary>
public sealed class HostValidator : AbstractValidator<DiscoveredHost>
{
    public HostValidator()
    {
        // Allowed characters are letters, digits, hyphen, underscore and dot, so a dotted name
        // passes but a name with a space fails.
        RuleFor(x => x.Hostname)
            .NotEmpty().WithMessage("Hostname is required")
            .MaximumLength(255).WithMessage("Hostname too long")
            .Matches(@"^[a-zA-Z0-9\-_.]+$").WithMessage("Hostname contains invalid characters");

        // Zero is accepted; only values below 0 or above 1024 fail.
        RuleFor(x => x.PhysicalCores)
            .GreaterThanOrEqualTo(0).WithMessage("Physical cores cannot be negative")
            .LessThanOrEqualTo(1024).WithMessage("Physical cores exceeds maximum (1024)");

        RuleFor(x => x.PhysicalSockets)
            .GreaterThanOrEqualTo(0).WithMessage("Sockets cannot be negative")
            .LessThanOrEqualTo(64).WithMessage("Sockets exceeds maximum (64)");

        // The guard skips the range check when the factor is 0 or less, so 0 passes as unset, 0.5
        // passes and 1.5 fails.
        RuleFor(x => x.CoreFactor)
            .InclusiveBetween(0.25m, 1.0m).WithMessage("Core factor must be between 0.25 and 1.0")
            .When(x => x.CoreFactor > 0);

        // VMware soft partitioning validation
        RuleFor(x => x.VmwareHostCores)
            .GreaterThan(0).WithMessage("VMware host cores required for soft partitioning")
            .When(x => x.VirtTech == Enums.VirtualizationTech.VMware && x.PartitionType == Enums.PartitionType.Soft);
    }
}
