using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using LordaVan.Core.Interfaces;
using LordaVan.Engine.Mappers;
using LordaVan.Engine.Services;
using LordaVan.Infrastructure.Data;
using LordaVan.Infrastructure.Services;

namespace LordaVan.Tests;

/// <summary>
/// The Core/Engine/Infrastructure services as App.xaml.cs registers them, in one scope, on an
/// encrypted SQLite file in a temp folder, created and seeded as at a first start.
/// </summary>
public sealed class TestServices : IServiceProvider, IDisposable
{
    public string DataDir { get; } = Directory.CreateTempSubdirectory("lordavan-").FullName;
    private readonly ServiceProvider _root;
    private readonly IServiceScope _scope;

    private TestServices()
    {
        SQLitePCL.Batteries_V2.Init();
        var dbPath = Path.Combine(DataDir, "lordavan.db");
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddDbContext<LordaVanDbContext>(opt =>
        {
            var connection = new SqliteConnection($"Data Source={dbPath};Password=test-key");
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
        _root = services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true, ValidateScopes = true });
        _scope = _root.CreateScope();
        var db = this.GetRequiredService<LordaVanDbContext>();
        db.Database.EnsureCreated();
        SeedData.EnsureDefaults(db);
    }

    public static TestServices Create() => new();

    public object? GetService(Type serviceType) => _scope.ServiceProvider.GetService(serviceType);

    public void Dispose()
    {
        _scope.Dispose();
        _root.Dispose();
        SqliteConnection.ClearAllPools();
        Directory.Delete(DataDir, true);
    }
}
