using LordaVan.Core.Validation;

namespace LordaVan.Infrastructure.Services;

/// <summary>
/// Reads the LMS script outputs the user picked (a folder, or files) into the dictionary
/// LordaVanLocalService.ImportLmsAsync takes, keyed as LmsScriptParser.Parse looks them up,
/// and checks it with LmsImportValidator.
/// </summary>
public sealed class BulkImportService
{
    /// <summary>
    /// Only files directly in the folder are read, not subfolders.
    /// </summary>
    public Task<LmsScriptSet> ReadFolderAsync(string folder, CancellationToken ct = default)
        => ReadFilesAsync(Directory.GetFiles(folder), ct);

    public async Task<LmsScriptSet> ReadFilesAsync(IEnumerable<string> paths, CancellationToken ct = default)
    {
        var scripts = new Dictionary<string, string>();
        foreach (var path in paths)
            scripts[LmsScriptParser.KeyFor(Path.GetFileName(path))] = await File.ReadAllTextAsync(path, ct);
        // An empty list means the set can be imported.
        var errors = new LmsImportValidator().Validate(scripts).Errors.Select(e => e.ErrorMessage).ToList();
        return new LmsScriptSet(scripts, errors);
    }
}

/// <summary>The scripts read, and the validator's messages (none when they can be imported).</summary>
public sealed record LmsScriptSet(Dictionary<string, string> Scripts, IReadOnlyList<string> Errors);
