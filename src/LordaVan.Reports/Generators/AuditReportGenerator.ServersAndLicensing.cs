/*
 * Builds four sections of an audit PDF with QuestPDF's fluent API, each method appending items to
 * a ColumnDescriptor supplied by the caller: a VMware warning box, a servers table, an
 * entitlements table and a ranked recommendations table with a savings total. Fixed labels come
 * through T, and recommendation text goes through ReportTranslationHelper with the shared _lang
 * field, so both must agree on the output language. Every table follows one pattern: relative
 * column widths, a coloured header row, then cells added left to right, so each loop pass must add
 * exactly as many cells as there are columns.
 */
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using LordaVan.Reports.Helpers;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace LordaVan.Reports.Generators;

public sealed partial class AuditReportGenerator {
/// <summary>
/// Lists only results whose VmwareWarning flag is set; if none are set, the box still renders with
/// just its title and description. A result without a DatabaseInstance is shown as "Unknown".
/// </summary>
private void ComposeVmwareWarning(ColumnDescriptor col, IReadOnlyList<ComplianceResult> results) {
        col.Item()
            .Background(Colors.Orange.Lighten4)
            .Padding(10)
            .Border(1)
            .BorderColor(Colors.Orange.Medium)
            .Column(c =>
            {
                c.Item().Text(T("vmware_title"))
                    .FontSize(12)
                    .Bold()
                    .FontColor(Colors.Orange.Darken3);

                c.Item().PaddingTop(4).Text(T("vmware_desc"))
                    .FontSize(9)
                    .FontColor(Colors.Orange.Darken3);

                foreach (var result in results.Where(r => r.VmwareWarning))
                {
                    var name = result.DatabaseInstance?.InstanceName ?? "Unknown";
                    // With EffectiveCores 16 and TotalExposureUSD 123456.7, the line reads "  •
                    // name: 16 <cores_arrow text> $123,457". N0 rounds to whole units and uses the
                    // current culture's group separator, while the dollar sign is literal.
                    c.Item().PaddingTop(2).Text($"  • {name}: {result.EffectiveCores} {T("cores_arrow")} " +
                        $"${result.TotalExposureUSD:N0}")
                        .FontSize(9)
                        .Bold()
                        .FontColor(Colors.Orange.Darken4);
                }
            });
    }

    private void ComposeServers(ColumnDescriptor col, IReadOnlyList<DiscoveredHost> hosts) {
        col.Item().Text(T("servers_title"))
            .FontSize(14)
            .Bold()
            .FontColor(Colors.Blue.Darken2);

        col.Item().Table(table =>
        {
            // Widths are proportions of their sum, 8.4, so each 2-unit text column gets about 24%
            // of the width and each 0.8 column about 10%.
            table.ColumnsDefinition(c =>
            {
                c.RelativeColumn(2);
                c.RelativeColumn(2);
                c.RelativeColumn(0.8f);
                c.RelativeColumn(0.8f);
                c.RelativeColumn(0.8f);
                c.RelativeColumn(1f);
                c.RelativeColumn(1f);
            });

            var headers = new[] {
                T("hostname"), T("os"), T("cores"), T("sockets"),
                T("core_factor"), T("virtualized"), T("exposure")
            };
            table.Header(header =>
            {
                foreach (var h in headers)
                    header.Cell().Background(Colors.Blue.Darken2).Padding(4)
                        .Text(h).FontSize(7).Bold().FontColor(Colors.White);
            });

            foreach (var host in hosts) {
                // Shades the whole row light orange for virtualized hosts so they stand out from
                // physical ones.
                var bg = host.IsVirtualized ? Colors.Orange.Lighten5 : Colors.White;
                table.Cell().Background(bg).Padding(3).Text(host.Hostname).FontSize(8).Bold();
                table.Cell().Background(bg).Padding(3).Text(host.OperatingSystem ?? "—").FontSize(7);
                table.Cell().Background(bg).Padding(3).Text($"{host.PhysicalCores}").FontSize(8);
                table.Cell().Background(bg).Padding(3).Text($"{host.PhysicalSockets}").FontSize(8);
                table.Cell().Background(bg).Padding(3).Text($"{host.CoreFactor:N2}").FontSize(8);
                // Shows the VirtTech value only for virtualized hosts, otherwise the translated
                // "no", with orange or green text matching that case.
                table.Cell().Background(bg).Padding(3).Text(
                    host.IsVirtualized ? $"{host.VirtTech}" : T("no"))
                    .FontSize(7)
                    .FontColor(host.IsVirtualized ? Colors.Orange.Medium : Colors.Green.Medium);
                // Fills the seventh column with a dash for every host, keeping each row at seven
                // cells.
                table.Cell().Background(bg).Padding(3).Text("—").FontSize(8);
            }
        });
    }

    private void ComposeEntitlements(ColumnDescriptor col,
        IReadOnlyList<LicenseEntitlement> entitlements) {
        col.Item().Text(T("entitlements_title"))
            .FontSize(14)
            .Bold()
            .FontColor(Colors.Blue.Darken2);

        col.Item().Table(table =>
        {
            // Seven columns, matching the seven headers and the seven cells added per entitlement.
            table.ColumnsDefinition(c =>
            {
                c.RelativeColumn(2.5f);
                c.RelativeColumn(1f);
                c.RelativeColumn(0.8f);
                c.RelativeColumn(1.2f);
                c.RelativeColumn(1.2f);
                c.RelativeColumn(1f);
                c.RelativeColumn(1.2f);
            });

            var headers = new[] {
                T("product"), T("metric"), T("qty"), T("contract"),
                T("support_expiry"), T("unit_price"), T("annual_cost")
            };
            table.Header(header =>
            {
                foreach (var h in headers)
                    header.Cell().Background(Colors.Blue.Darken2).Padding(4)
                        .Text(h).FontSize(7).Bold().FontColor(Colors.White);
            });

            foreach (var e in entitlements) {
                // True when an expiry date exists and falls within the next 90 days, which
                // includes dates already past. For example, an expiry 30 days away is flagged,
                // while one 120 days away or a missing date is not.
                var isExpiringSoon = e.SupportExpiry.HasValue &&
                    e.SupportExpiry.Value < DateTime.UtcNow.AddDays(90);

                table.Cell().Padding(3).Text(e.ProductName).FontSize(8);
                table.Cell().Padding(3).Text(e.MetricType.ToString()).FontSize(8);
                table.Cell().Padding(3).Text($"{e.Quantity}").FontSize(8);
                table.Cell().Padding(3).Text(e.ContractNumber ?? "—").FontSize(8);
                table.Cell().Padding(3).Text(e.SupportExpiry?.ToString("yyyy-MM-dd") ?? "—")
                    .FontSize(8)
                    .FontColor(isExpiringSoon ? Colors.Red.Medium : Colors.Grey.Darken3);
                // A missing UnitPrice prints as $0 rather than a blank.
                table.Cell().Padding(3).Text($"${e.UnitPrice ?? 0:N0}").FontSize(8);
                // Annual cost is UnitPrice times Quantity, with null treated as 0. For example,
                // 47,500 × 4 renders as $190,000.
                table.Cell().Padding(3).Text($"${(e.UnitPrice ?? 0) * e.Quantity:N0}").FontSize(8).Bold();
            }
        });
    }

    private void ComposeRecommendations(ColumnDescriptor col,
        IReadOnlyList<LicenseRecommendation> recommendations) {
        col.Item().Text(T("recs_title"))
            .FontSize(14)
            .Bold()
            .FontColor(Colors.Blue.Darken2);

        // Totals all recommendations before sorting, and gives 0 for an empty list. The per_year
        // text is appended straight after the amount with no space.
        var totalSavings = recommendations.Sum(r => r.EstimatedSavingsUSD);
        col.Item().Text($"{T("potential_savings")}: ${totalSavings:N0}{T("per_year")}")
            .FontSize(11)
            .Bold()
            .FontColor(Colors.Green.Darken1);

        col.Item().Table(table => {
            table.ColumnsDefinition(c => {
                c.RelativeColumn(0.4f);
                c.RelativeColumn(3f);
                c.RelativeColumn(1.2f);
                c.RelativeColumn(0.8f);
                c.RelativeColumn(0.8f);
                c.RelativeColumn(1f);
            });

            // The "#" header is literal and is not passed through T.
            var headers = new[] { "#", T("recommendation"), T("savings_yr"), T("effort"), T("downtime"), T("priority") };
            table.Header(header => {
                foreach (var h in headers)
                    header.Cell().Background(Colors.Green.Darken2).Padding(4)
                        .Text(h).FontSize(7).Bold().FontColor(Colors.White);
            });

            var index = 0;
            // Rows are ranked by savings, highest first, and numbered from 1 after sorting. LINQ's
            // ordering is stable, so ties keep their input order.
            foreach (var rec in recommendations.OrderByDescending(l => l.EstimatedSavingsUSD)) {
                index++;
                table.Cell().Padding(3).Text($"{index}").FontSize(8);
                table.Cell().Padding(3).Column(c =>
                {
                    c.Item().Text(ReportTranslationHelper.TranslateTitle(rec.Title, rec.Type, _lang))
                        .FontSize(8)
                        .Bold();
                    // Description and steps are optional and are only added when non-empty. The
                    // description translation also receives the savings figure.
                    if (!string.IsNullOrEmpty(rec.Description))
                        c.Item().Text(ReportTranslationHelper.TranslateDescription(rec.Description, rec.Type, _lang, rec.EstimatedSavingsUSD))
                            .FontSize(7)
                            .FontColor(Colors.Grey.Medium);
                    if (!string.IsNullOrEmpty(rec.Steps))
                    {
                        c.Item().PaddingTop(3).Text(T("impl_steps"))
                            .FontSize(6.5f)
                            .Bold()
                            .FontColor(Colors.Blue.Darken2);
                        // Translates the steps as one string, then splits it into lines and drops
                        // empty entries. Lines containing only spaces survive the split and render
                        // blank after Trim, which also strips a trailing carriage return.
                        var stepLines = ReportTranslationHelper.TranslateSteps(rec.Steps, _lang)
                            .Split('\n', StringSplitOptions.RemoveEmptyEntries);
                        foreach (var step in stepLines)
                            c.Item().Text(step.Trim()).FontSize(6.5f).FontColor(Colors.Grey.Darken1);
                    }
                });
                table.Cell().Padding(3).Text($"${rec.EstimatedSavingsUSD:N0}")
                    .FontSize(8)
                    .Bold()
                    .FontColor(Colors.Green.Darken1);
                // Effort is shown as a day count with a "d" suffix, for example "3d".
                table.Cell().Padding(3).Text($"{rec.EffortDays}d").FontSize(8);
                table.Cell().Padding(3).Text(rec.RequiresDowntime ? T("yes") : T("no"))
                    .FontSize(8)
                    .FontColor(rec.RequiresDowntime ? Colors.Orange.Medium : Colors.Green.Medium);
                // The colour is chosen from the untranslated Priority string using exact,
                // case-sensitive matches. "Critical" is red, "High" is orange, and any other value
                // is grey.
                table.Cell().Padding(3).Text(ReportTranslationHelper.TranslatePriority(rec.Priority, _lang))
                    .FontSize(8)
                    .Bold()
                    .FontColor(rec.Priority == "Critical" ? Colors.Red.Medium
                        : rec.Priority == "High" ? Colors.Orange.Medium : Colors.Grey.Darken1);
            }
        });
    }
}
