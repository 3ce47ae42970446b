/*
 * Generates PDF, Excel or JSON reports and hands the bytes to the host's save dialog. The host
 * count is loaded on initialization. While a download runs, _busy holds the kind being built.
 * Afterwards _ok, _message and _file describe the outcome.
 */
using Microsoft.AspNetCore.Components;
using LordaVan.Dashboard.Services;

namespace LordaVan.Dashboard.Pages;

public partial class Reports
{
    [Inject] private LocalizationService L { get; set; } = default!;
    [Inject] private LordaVanLocalService Api { get; set; } = default!;
    [Inject] private IFolderDialogService Dialogs { get; set; } = default!;

    private int? _hostCount;
    private string? _busy, _message, _file;
    private bool _ok;

    protected override async Task OnInitializedAsync() => _hostCount = (await Api.GetServersAsync()).Count;

    /// <summary>Builds the report in the language the user has chosen and hands it to the host's save dialog under a dated name.</summary>
    private async Task DownloadAsync(string kind)
    {
        // Stores which report is being built, not just a flag, so the page can tell which download
        // is in progress.
        _busy = kind;
        try
        {
            var lang = L.CurrentLanguage;
            var date = DateTime.Now.ToString("yyyy-MM-dd");
            // Any kind other than "pdf" or "xlsx" produces the JSON export. Its file name carries
            // no language, because that download takes no language.
            var (data, file, filter) = kind switch
            {
                "pdf" => (await Api.DownloadAuditReportAsync(lang), $"LordaVan_Audit_{date}_{lang}.pdf", "PDF|*.pdf"),
                "xlsx" => (await Api.DownloadExcelReportAsync(lang), $"LordaVan_Report_{date}_{lang}.xlsx", "Excel|*.xlsx"),
                _ => (await Api.DownloadJsonReportAsync(), $"LordaVan_Export_{date}.json", "JSON|*.json")
            };
            // Null or empty data skips the dialog entirely and counts as not saved.
            _ok = data is { Length: > 0 } && Dialogs.SaveAndOpen(data, file, filter);
            // Message choice: no data comes first, then saved, then not saved when the dialog
            // returned false.
            _message = L.T(data is not { Length: > 0 } ? "rep.no_data" : _ok ? "rep.saved" : "rep.not_saved");
            _file = data is { Length: > 0 } ? file : null;
        }
        catch (Exception ex) { _ok = false; _message = L.T("rep.failed"); _file = ex.Message; }
        finally { _busy = null; }
    }
}
