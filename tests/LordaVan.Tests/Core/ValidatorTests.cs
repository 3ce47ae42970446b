/*
 * Runs each validator once on a value it must accept and once on a value it must refuse, through
 * the shared Check helper, which also demands the exact error message. In each pair the two values
 * differ in one field only, so each pair pins one rule: a required name, the version pattern, a
 * positive quantity, VMware host cores under soft partitioning, and the presence of version.sql in
 * an LMS import.
 */
using FluentValidation;
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using LordaVan.Core.Validation;

namespace LordaVan.Tests.Core;

public class ValidatorTests
{
    private static void Check<T>(AbstractValidator<T> validator, T valid, T invalid, string message)
    {
        Assert.True(validator.Validate(valid).IsValid);
        var result = validator.Validate(invalid);
        Assert.False(result.IsValid);
        // Messages are compared exactly, so rewording a rule's message fails this test.
        Assert.Contains(result.Errors, e => e.ErrorMessage == message);
    }

    [Fact]
    public void EachValidator_PassesAGoodValue_AndRefusesABadOne()
    {
        Check(new CompanyInfoValidator(),
            new Organization { Name = "Acme" }, new Organization { Name = "" }, "Organization name is required");

        Check(new DatabaseInstanceValidator(),
            new OracleDatabaseInstance { InstanceName = "ORCL", Version = "19.0.0.0" },
            new OracleDatabaseInstance { InstanceName = "ORCL", Version = "nineteen" },
            "Invalid version format (expected: 19.0.0.0)");

        Check(new EntitlementValidator(),
            new LicenseEntitlement { ProductName = "Database Enterprise Edition", Quantity = 4 },
            new LicenseEntitlement { ProductName = "Database Enterprise Edition", Quantity = 0 },
            "Quantity must be positive");

        // The bad host keeps VMware and soft partitioning but gives zero host cores, which this
        // rule refuses.
        Check(new HostValidator(),
            new DiscoveredHost { Hostname = "db01", PhysicalCores = 8, VirtTech = VirtualizationTech.VMware, PartitionType = PartitionType.Soft, VmwareHostCores = 32 },
            new DiscoveredHost { Hostname = "db01", PhysicalCores = 8, VirtTech = VirtualizationTech.VMware, PartitionType = PartitionType.Soft, VmwareHostCores = 0 },
            "VMware host cores required for soft partitioning");

        Check(new LmsImportValidator(),
            new Dictionary<string, string> { ["version.sql"] = "Oracle Database 19c Enterprise Edition" },
            new Dictionary<string, string> { ["options.csv"] = "x" },
            "version.sql is required for Oracle edition detection");

        Check(new WhatIfScenarioValidator(),
            new WhatIfScenario { Name = "Drop test host" }, new WhatIfScenario { Name = "" }, "Scenario name is required");
    }
}
