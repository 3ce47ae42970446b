using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using LordaVan.Dashboard.Host;

namespace LordaVan.Tests;

/// <summary>
/// The services as the program builds them (the shared set-up), in one scope, on an
/// encrypted SQLite file in a temp folder, created and seeded as at a first start.
/// </summary>
public sealed class TestServices : IServiceProvider, IDisposable
{
    public string DataDir { get; } = Directory.CreateTempSubdirectory("lordavan-").FullName;
    private readonly ServiceProvider _root;
    private readonly IServiceScope _scope;

    private TestServices()
    {
        var services = new ServiceCollection();
        // The same registration the program uses, so the tests run against its real wiring.
        services.AddLordaVan(DataDir, "test-key", "");
        // Validation makes a missing registration, or a scoped service resolved from the root,
        // fail when the provider is built.
        _root = services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true, ValidateScopes = true });
        // One scope per test, so scoped services resolve to the same instance across calls.
        _scope = _root.CreateScope();
    }

    public static TestServices Create() => new();

    public object? GetService(Type serviceType) => _scope.ServiceProvider.GetService(serviceType);

    public void Dispose()
    {
        _scope.Dispose();
        _root.Dispose();
        // Pooled connections keep the SQLite file open, which would make the folder delete fail.
        SqliteConnection.ClearAllPools();
        Directory.Delete(DataDir, true);
    }
}
