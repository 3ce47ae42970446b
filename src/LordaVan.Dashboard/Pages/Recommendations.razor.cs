/*
 * Shows recommendations loaded on initialization. Generating replaces the data and records how
 * many recommendations resulted. Accepting or dismissing one reloads the whole summary, so the
 * list reflects the service's new state.
 */
using Microsoft.AspNetCore.Components;
using LordaVan.Dashboard.Services;

namespace LordaVan.Dashboard.Pages;

public partial class Recommendations
{
    [Inject] private LocalizationService L { get; set; } = default!;
    [Inject] private LordaVanLocalService Api { get; set; } = default!;

    private RecommendationSummaryDto? _data;
    private bool _busy;
    private int? _generated;

    protected override async Task OnInitializedAsync() => _data = await Api.GetRecommendationsAsync();

    private async Task GenerateAsync()
    {
        _busy = true;
        // _generated keeps the total count of the freshly generated summary; _busy is cleared even
        // when generation throws.
        try { _data = await Api.GenerateRecommendationsAsync(); _generated = _data.TotalCount; }
        finally { _busy = false; }
    }

    private async Task AcceptAsync(Guid id)
    {
        await Api.AcceptRecommendationAsync(id);
        // Reloads the whole summary rather than editing the list locally.
        _data = await Api.GetRecommendationsAsync();
    }

    private async Task DismissAsync(Guid id)
    {
        await Api.DismissRecommendationAsync(id);
        _data = await Api.GetRecommendationsAsync();
    }
}
