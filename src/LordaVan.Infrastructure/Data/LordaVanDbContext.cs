/*
 * Exposes one typed query and insert point per stored entity. Each property simply returns the
 * context's own Set<T>() for that type, so EF builds all these types into the model, and callers
 * such as SeedData and the services read and add through them. The context holds no state beyond
 * what DbContext tracks, and the provider and connection arrive through the options passed to the
 * constructor.
 */
using Microsoft.EntityFrameworkCore;
using LordaVan.Core.Entities;

namespace LordaVan.Infrastructure.Data;

/// <summary>
/// The local SQLite database. Its schema comes from Database.EnsureCreated() (no migrations);
/// keys and relationships follow EF conventions from the entities' Id/…Id properties and navigations.
/// </summary>
public sealed class LordaVanDbContext(DbContextOptions<LordaVanDbContext> options) : DbContext(options)
{
    public DbSet<Organization> Organizations => Set<Organization>();
    /// <summary>
    /// Written as Core.Entities.Environment so the name cannot be confused with System.Environment.
    /// </summary>
    public DbSet<Core.Entities.Environment> Environments => Set<Core.Entities.Environment>();
    /// <summary>
    /// Property names do not always follow the entity names (Hosts holds DiscoveredHost, Features
    /// holds DetectedFeature), and queries elsewhere use these property names.
    /// </summary>
    public DbSet<DiscoveredHost> Hosts => Set<DiscoveredHost>();
    public DbSet<OracleDatabaseInstance> DatabaseInstances => Set<OracleDatabaseInstance>();
    public DbSet<ScanSnapshot> Snapshots => Set<ScanSnapshot>();
    public DbSet<DetectedFeature> Features => Set<DetectedFeature>();
    public DbSet<DetectedOption> Options => Set<DetectedOption>();
    public DbSet<ComplianceResult> ComplianceResults => Set<ComplianceResult>();
    public DbSet<LicenseEntitlement> Entitlements => Set<LicenseEntitlement>();
    public DbSet<CoreFactorEntry> CoreFactors => Set<CoreFactorEntry>();
    public DbSet<ComplianceTrend> Trends => Set<ComplianceTrend>();
    public DbSet<ComplianceAlert> Alerts => Set<ComplianceAlert>();
    public DbSet<LicenseRecommendation> Recommendations => Set<LicenseRecommendation>();
    public DbSet<JavaInstallation> JavaInstallations => Set<JavaInstallation>();
    public DbSet<MiddlewareInstance> MiddlewareInstances => Set<MiddlewareInstance>();
    public DbSet<CloudOracleInstance> CloudInstances => Set<CloudOracleInstance>();
    public DbSet<WhatIfScenario> WhatIfScenarios => Set<WhatIfScenario>();
    public DbSet<AuditLogEntry> AuditLog => Set<AuditLogEntry>();
    public DbSet<NotificationSetting> NotificationSettings => Set<NotificationSetting>();
    public DbSet<ScheduledReport> ScheduledReports => Set<ScheduledReport>();
}
