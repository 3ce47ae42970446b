/*
 * Loads audit log entries once from the local service when the page initializes, passing 100; the
 * list stays null until the call completes.
 */
using Microsoft.AspNetCore.Components;
using LordaVan.Dashboard.Services;

namespace LordaVan.Dashboard.Pages;

public partial class AuditLog
{
    [Inject] private LocalizationService L { get; set; } = default!;
    [Inject] private LordaVanLocalService Api { get; set; } = default!;

    private List<AuditLogEntryDto>? _entries;

    protected override async Task OnInitializedAsync() => _entries = await Api.GetAuditLogAsync(100);
}
