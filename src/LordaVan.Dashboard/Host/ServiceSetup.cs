/*
 * Registers everything the dashboard needs in the container. That covers the database context,
 * engine and report services, page services, the policy service and the licence manager. It then
 * creates and seeds the database once, before returning. The policy service is built and
 * initialized right here, rather than by the container, so the stored policy's prices are in force
 * before any page resolves a service. The call reads and writes the data folder, so dataDir must
 * already be usable.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using LordaVan.Core.Interfaces;
using LordaVan.Dashboard.Services;
using LordaVan.Engine.Mappers;
using LordaVan.Engine.Policy;
using LordaVan.Engine.Services;
using LordaVan.Infrastructure.Data;
using LordaVan.Infrastructure.Services;
using LordaVan.License;
using LordaVan.Reports.Generators;

namespace LordaVan.Dashboard.Host;

/// <summary>
/// The service set-up shared by the WPF app, the web host and the tests: every registration but the host's
/// own (logging sinks, folder dialogs, the web view), then the database created and seeded.
/// </summary>
public static class ServiceSetup
{
    public static IServiceCollection AddLordaVan(this IServiceCollection services, string dataDir, string dbKey, string publicKeyXml)
    {
        // Initializes the SQLitePCL native provider before any SqliteConnection is opened, both in
        // the contexts and in the seeding context below.
        SQLitePCL.Batteries_V2.Init();
        // The database file is lordavan.db inside dataDir, and dbKey goes into the connection
        // string as its Password value.
        var connectionString = $"Data Source={Path.Combine(dataDir, "lordavan.db")};Password={dbKey}";

        services.AddLogging();
        services.AddDbContext<LordaVanDbContext>(opt =>
        {
            // The options action runs for each scoped context, so each context gets its own
            // connection, opened before EF Core receives it.
            var connection = new SqliteConnection(connectionString);
            connection.Open();
            opt.UseSqlite(connection);
        }, ServiceLifetime.Scoped, ServiceLifetime.Scoped);

        services.AddSingleton<IFeatureLicenseMapper, FeatureLicenseMapper>();
        services.AddSingleton<ICoreFactorResolver, CoreFactorResolver>();
        services.AddScoped<IComplianceEngine, ComplianceEngine>();
        services.AddScoped<RecommendationEngine>();
        services.AddScoped<WhatIfSimulator>();
        services.AddScoped<LmsScriptParser>();
        services.AddScoped<AlertService>();
        services.AddScoped<AuditLogService>();
        services.AddScoped<TrendService>();
        services.AddScoped<CloudDiscoveryService>();
        services.AddScoped<ScanProcessingService>();
        services.AddScoped<BulkImportService>();

        services.AddScoped<AuditReportGenerator>();
        services.AddScoped<ExcelReportGenerator>();

        services.AddScoped<LordaVanLocalService>();
        services.AddSingleton<LocalizationService>();
        services.AddSingleton<AppStateService>();

        // Initialized synchronously with GetAwaiter().GetResult(), because registration is
        // synchronous; the active policy's prices are applied before the singleton is registered.
        var policyService = new OraPolicyService(dataDir);
        policyService.InitializeAsync().GetAwaiter().GetResult();
        services.AddSingleton(policyService);

        services.AddSingleton(new LicenseManager
        {
            ProductId = "LordaVan",
            TrialDays = 14,
            DataDir = dataDir,
            PublicKeyXml = publicKeyXml,
        });
        services.AddSingleton<LicenseGuardService>();

        // A separate short-lived context, outside the container, creates the schema if it is
        // absent and seeds defaults; it is disposed when the method returns.
        using var db = new LordaVanDbContext(new DbContextOptionsBuilder<LordaVanDbContext>().UseSqlite(connectionString).Options);
        db.Database.EnsureCreated();
        SeedData.EnsureDefaults(db);
        return services;
    }
}
