/*
 * Imports LMS script output picked as a folder or as files. BulkImportService reads the scripts,
 * and the local service imports them. On success it notifies AppStateService so other views can
 * refresh. A cancelled dialog, read errors or a null import result each end in messages rather
 * than an exception. Clearing all data resets the page state and sends the matching notification.
 */
using Microsoft.AspNetCore.Components;
using LordaVan.Dashboard.Services;
using LordaVan.Infrastructure.Services;

namespace LordaVan.Dashboard.Pages;

public partial class LmsImport
{
    [Inject] private AppStateService AppState { get; set; } = default!;
    [Inject] private LocalizationService L { get; set; } = default!;
    [Inject] private LordaVanLocalService Api { get; set; } = default!;
    [Inject] private IFolderDialogService Dialogs { get; set; } = default!;
    [Inject] private BulkImportService Bulk { get; set; } = default!;

    private LmsParseResultDto? _result;
    private List<string> _errors = [];
    private string? _done;
    private bool _busy;
    private bool _confirmClear;

    private Task PickFolderAsync()
    {
        var folder = Dialogs.BrowseFolder(L.T("lms.pick_folder"));
        // A cancelled dialog passes null, which ImportAsync turns into the "pick cancelled"
        // message instead of reading anything.
        return ImportAsync(folder is null ? null : () => Bulk.ReadFolderAsync(folder));
    }

    private Task PickFilesAsync()
    {
        var files = Dialogs.BrowseFiles(L.T("lms.pick_files"));
        return ImportAsync(files is null ? null : () => Bulk.ReadFilesAsync(files));
    }

    private async Task ImportAsync(Func<Task<LmsScriptSet>>? read)
    {
        // Resets messages and any pending clear confirmation at the start of every attempt;
        // _result from an earlier import is left as it is.
        _errors = []; _done = null; _confirmClear = false;
        if (read is null) { _errors.Add(L.T("lms.pick_cancelled")); return; }
        _busy = true;
        try
        {
            var set = await read();
            // Any read error stops the import entirely, so a partly readable set is never sent.
            if (set.Errors.Count > 0) { _errors.AddRange(set.Errors); return; }
            _result = await Api.ImportLmsAsync(set.Scripts);
            if (_result is null) { _errors.Add(L.T("lms.import_failed")); return; }
            _done = L.T("lms.imported", _result.Hostname ?? "", set.Scripts.Count);
            // Raised only after a non-null import result, so listeners refresh only when data
            // actually changed.
            AppState.NotifyDataImported();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { _errors.Add(ex.Message); }
        finally { _busy = false; }
    }

    /// <summary>
    /// Performs no confirmation check itself; _confirmClear is only reset here.
    /// </summary>
    private async Task ClearAsync()
    {
        await Api.ClearAllDataAsync();
        _result = null; _errors = []; _confirmClear = false;
        _done = L.T("lms.cleared");
        AppState.NotifyDataCleared();
    }
}
