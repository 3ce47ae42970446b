using Bunit;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using LordaVan.Dashboard.Host;
using LordaVan.Dashboard.Services;
using LordaVan.Infrastructure.Services;

namespace LordaVan.Tests.Pages;

/// <summary>
/// bUnit context over the services as the program builds them (the shared set-up) on a temp folder.
/// It is also the host's file dialogs: picks answer with <see cref="PickedFolder"/>, saves land in <see cref="Saved"/>.
/// </summary>
public abstract class PageTestContext : BunitContext, IFolderDialogService
{
    /// <summary>
    /// Each context gets its own temp folder, so tests share no database.
    /// </summary>
    protected string DataDir { get; } = Directory.CreateTempSubdirectory("lordavan-page-").FullName;
    protected string? PickedFolder { get; set; }
    protected Dictionary<string, byte[]> Saved { get; } = new();

    protected PageTestContext()
    {
        Services.AddLordaVan(DataDir, "test-key", "");
        // This is registered after AddLordaVan, so GetRequiredService resolves this context as the
        // dialog service, the last registration winning.
        Services.AddSingleton<IFolderDialogService>(this);
        // In loose mode, JS calls nobody set up return defaults instead of failing the render.
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    protected T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    protected static string Sample(string host) => Path.Combine(AppContext.BaseDirectory, "Samples", "lms", host);

    /// <summary>Imports the LMS samples of each host as the LMS-import page does.</summary>
    protected async Task ImportSamplesAsync(params string[] hosts)
    {
        foreach (var host in hosts)
        {
            var set = await Get<BulkImportService>().ReadFolderAsync(Sample(host));
            // Any import result counts as success here; a null one fails the test.
            Assert.NotNull(await Get<LordaVanLocalService>().ImportLmsAsync(set.Scripts));
        }
    }

    string? IFolderDialogService.BrowseFolder(string title) => PickedFolder;
    /// <summary>
    /// Null when nothing is picked, as from a cancelled dialog.
    /// </summary>
    string[]? IFolderDialogService.BrowseFiles(string title, string filter) => PickedFolder is null ? null : Directory.GetFiles(PickedFolder);
    /// <summary>
    /// Each save is kept under its default file name and reported as done.
    /// </summary>
    bool IFolderDialogService.SaveAndOpen(byte[] data, string defaultFilename, string filter) { Saved[defaultFilename] = data; return true; }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // Pooled SQLite connections keep the database file open. The pools are cleared first so
        // the folder can be deleted.
        SqliteConnection.ClearAllPools();
        Directory.Delete(DataDir, true);
    }
}
