/*
 * Parses the sample LMS script outputs copied under Samples/lms/<host> beside the test binaries,
 * keying each file with LmsScriptParser.KeyFor as BulkImportService does. It also checks the bulk
 * reader on a whole folder and on an empty pick.
 */
using Microsoft.Extensions.DependencyInjection;
using LordaVan.Core.Enums;
using LordaVan.Infrastructure.Services;

namespace LordaVan.Tests.Infrastructure;

public class LmsImportTests
{
    private static string Sample(string host) => Path.Combine(AppContext.BaseDirectory, "Samples", "lms", host);

    [Fact]
    public void Parse_SampleHosts_GiveHostEditionCoresProcessorsAndOptionExposure()
    {
        using var sp = TestServices.Create();
        var parser = sp.GetRequiredService<LmsScriptParser>();
        Dictionary<string, string> Scripts(string host) => Directory.GetFiles(Sample(host))
            .ToDictionary(f => LmsScriptParser.KeyFor(Path.GetFileName(f)), File.ReadAllText);

        var ee = parser.Parse(Scripts("dbprod01"));
        Assert.Equal(("dbprod01", OracleEdition.EnterpriseEdition, 16, 2, 8), (ee.Hostname, ee.Edition, ee.PhysicalCores, ee.PhysicalSockets, ee.ProcessorsRequired));
        Assert.Equal("Diagnostics Pack", Assert.Single(ee.RequiredOptions).Key);
        // 8 processors × 47,500 = 380,000 for the database, plus 60,000 for Diagnostics Pack
        // (7,500 per processor), makes 440,000.
        Assert.Equal((60_000m, 440_000m), (ee.OptionExposureUSD, ee.EstimatedExposureUSD));
        Assert.Equal("Oracle WebLogic Server", Assert.Single(ee.MiddlewareEntries).ProductName);
        Assert.True(Assert.Single(ee.JavaEntries).RequiresLicense);

        // The 19c banner "Standard Edition 2" is SE2, not the old Standard Edition
        var se2 = parser.Parse(Scripts("dbcrm02"));
        Assert.Equal(("dbcrm02", OracleEdition.StandardEdition2, 4, 2), (se2.Hostname, se2.Edition, se2.PhysicalCores, se2.ProcessorsRequired));
        Assert.Empty(se2.RequiredOptions);
        // 2 processors × 17,500, with no options added.
        Assert.Equal(35_000m, se2.EstimatedExposureUSD);
    }

    [Fact]
    public async Task BulkImport_ReadsAFolderUnderParseKeys_AndAnEmptyPickGetsTheValidatorsMessage()
    {
        using var sp = TestServices.Create();
        var bulk = sp.GetRequiredService<BulkImportService>();

        var folder = await bulk.ReadFolderAsync(Sample("dbprod01"));
        Assert.Empty(folder.Errors);
        // Each file name becomes one parser key, and Order makes the comparison independent of the
        // folder's listing order.
        Assert.Equal(["cpu_count", "dba_feature_usage", "host_info", "java", "middleware", "v_option", "version"], folder.Scripts.Keys.Order());

        var empty = await bulk.ReadFilesAsync([]);
        Assert.Empty(empty.Scripts);
        // No files gives no scripts and the validator's own message rather than an exception.
        Assert.Contains("No script files provided", empty.Errors);
    }
}
