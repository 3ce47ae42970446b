/*
 * Contract for working out one database's compliance result from a scan snapshot, its host, the
 * entitlements and the core-factor table.
 */
using LordaVan.Core.Entities;

namespace LordaVan.Core.Interfaces;

public interface IComplianceEngine
{
    ComplianceResult Calculate(
        ScanSnapshot snapshot,
        DiscoveredHost host,
        OracleDatabaseInstance database,
        IReadOnlyList<LicenseEntitlement> entitlements,
        IReadOnlyList<CoreFactorEntry> coreFactors);
}
