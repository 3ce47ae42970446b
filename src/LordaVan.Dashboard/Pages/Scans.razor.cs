/*
 * Lists up to 50 recent scans, loading them at initialization and reloading whenever app state
 * reports data imported or cleared; Dispose detaches those handlers.
 */
using Microsoft.AspNetCore.Components;
using LordaVan.Dashboard.Services;

namespace LordaVan.Dashboard.Pages;

public partial class Scans : IDisposable
{
    [Inject] private AppStateService AppState { get; set; } = null!;

    [Inject] private LocalizationService L { get; set; } = null!;

    [Inject] private LordaVanLocalService Api { get; set; } = null!;

    private List<ScanSummaryDto> _scans = [];

    private bool _loading = true;

    protected override async Task OnInitializedAsync()
    {
        AppState.OnDataImported += OnAppDataChanged;

        AppState.OnDataCleared += OnAppDataChanged;

        await LoadScansAsync();
    }

    private async Task LoadScansAsync()
    {
        try
        {
            // Any failure yields an empty list; finally clears the loading flag either way.
            _scans = await Api.GetRecentScansAsync(50);
        }
        catch
        {
            _scans = [];
        }
        finally { _loading = false; }
    }

    private async void OnAppDataChanged()
    {
        // InvokeAsync runs the reload on the component's dispatcher, and StateHasChanged is needed
        // because an outside event does not trigger a render.
        await InvokeAsync(async () =>
        {
            await LoadScansAsync(); // Refresh scans list
            StateHasChanged();
        });
    }

    private string GetTimeAgo(DateTime dt)
    {
        // Subtracts from UtcNow, so dt must be UTC; 45 days gives "1mo ago", 90 minutes "1h ago".
        var d = DateTime.UtcNow - dt;
        if (d.TotalDays >= 30) return $"{(int)(d.TotalDays / 30)}mo ago";
        if (d.TotalDays >= 1) return $"{(int)d.TotalDays}d ago";
        if (d.TotalHours >= 1) return $"{(int)d.TotalHours}h ago";
        if (d.TotalMinutes >= 1) return $"{(int)d.TotalMinutes}m ago";
        return "Just now";
    }

    /// <summary>
    /// 4999 ms is fast, 5000 normal, 30000 slow.
    /// </summary>
    private string GetDurationClass(long ms) => ms switch
    {
        <= 4999 => "dur-fast",
        <= 29999 => "dur-normal",
        _ => "dur-slow"
    };

    public void Dispose()
    {
        AppState.OnDataImported -= OnAppDataChanged;
        AppState.OnDataCleared -= OnAppDataChanged;
    }
}
