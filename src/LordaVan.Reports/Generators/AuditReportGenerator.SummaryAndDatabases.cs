/*
 * Builds three sections of the audit PDF with the QuestPDF fluent API: an executive summary of KPI
 * boxes, a per-database licensing table, and a table of option-pack gaps. Each method adds its
 * heading and table to the column descriptor it is given, and every label is looked up through T.
 * The summary reads its exposure figure from the shared _totalExposure field rather than from the
 * results it is passed. The option section parses JSON stored on each result and draws nothing
 * when no gaps come out of it.
 */
using System.Text.Json;
using ClosedXML.Excel;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;

namespace LordaVan.Reports.Generators;

public sealed partial class AuditReportGenerator
{
    private void ComposeExecutiveSummary(ColumnDescriptor col,
        IReadOnlyList<ComplianceResult> results, IReadOnlyList<OracleDatabaseInstance> databases,
        IReadOnlyList<DiscoveredHost> hosts)
    {
        col.Item().Text(T("exec_summary")).FontSize(16).Bold().FontColor(Colors.Blue.Darken2);

        var totalExposure = _totalExposure;
        // With no results, or when every result has zero processor gap and zero exposure, the
        // average is fixed at 100. Otherwise it is the mean of CompliancePercent, so results at 70
        // and 90 give 80.
        var avgCompliance = results.Any()
            ? (results.All(r => r.ProcessorGap == 0 && r.TotalExposureUSD == 0) ? 100m : results.Average(r => r.CompliancePercent))
            : 100m;
        var compliant = results.Count(r => r.TotalExposureUSD == 0 && r.ProcessorGap == 0);
        // The grade is A at 95 or above, B at 80, C at 60 and D at 40, with F below that. For
        // example, 80 gives B and 79.9 gives C.
        var grade = avgCompliance >= 95 ? "A" :
                   avgCompliance >= 80 ? "B" :
                   avgCompliance >= 60 ? "C" :
                   avgCompliance >= 40 ? "D" : "F";

        col.Item().Table(table =>
        {
            // Six equal columns put all six KPI boxes on one row.
            table.ColumnsDefinition(c => { c.RelativeColumn(); c.RelativeColumn(); c.RelativeColumn(); c.RelativeColumn(); c.RelativeColumn(); c.RelativeColumn(); });

            table.Cell().Element(c => KpiBox(c, $"{databases.Count}", T("databases")));
            table.Cell().Element(c => KpiBox(c, $"{hosts.Count}", T("servers")));
            // This counts results with no gap and no exposure and shows them over the database
            // count. The box is green only when the two numbers match.
            table.Cell().Element(c => KpiBox(c, $"{compliant}/{databases.Count}", T("compliant"),
                compliant == databases.Count ? "green" : "orange"));
            table.Cell().Element(c => KpiBox(c, $"{avgCompliance:N1}%", T("compliance"),
                avgCompliance >= 90 ? "green" : "red"));
            table.Cell().Element(c => KpiBox(c, $"${totalExposure:N0}", T("total_exposure"),
                totalExposure > 0 ? "red" : "green", T("based_on_latest")));
            table.Cell().Element(c => KpiBox(c, $"{T("grade")}: {grade}", T("risk_rating"),
                grade is "D" or "F" ? "red" : grade is "C" ? "orange" : "green"));
        });
    }

    private void ComposeDatabaseDetail(ColumnDescriptor col,
        IReadOnlyList<ComplianceResult> results, IReadOnlyList<OracleDatabaseInstance> databases,
        IReadOnlyList<DiscoveredHost> hosts)
    {
        col.Item().Text(T("db_detail")).FontSize(14).Bold().FontColor(Colors.Blue.Darken2);

        col.Item().Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                // These eleven widths pair with the eleven headers below. QuestPDF fills cells
                // left to right, so if the counts differ, cells shift into the wrong columns.
                c.RelativeColumn(1.8f); c.RelativeColumn(1.5f); c.RelativeColumn(1.8f);
                c.RelativeColumn(0.7f); c.RelativeColumn(0.6f); c.RelativeColumn(0.7f);
                c.RelativeColumn(0.7f); c.RelativeColumn(0.7f); c.RelativeColumn(0.8f);
                c.RelativeColumn(1f); c.RelativeColumn(0.8f);
            });

            var headers = new[] { T("database"), T("host"), T("edition"), T("cores"), T("factor"), T("req"), T("own"), T("gap"), T("compliance"), T("exposure"), T("risk") };
            table.Header(header =>
            {
                foreach (var h in headers)
                    header.Cell().Background(Colors.Blue.Darken2).Padding(4)
                        .Text(h).FontSize(7).Bold().FontColor(Colors.White);
            });

            // Rows are ordered by exposure, highest first. The database is matched by
            // DatabaseInstanceId and the host by that database's HostId; a missing match prints a
            // dash.
            foreach (var result in results.OrderByDescending(r => r.TotalExposureUSD))
            {
                var db = databases.FirstOrDefault(d => d.Id == result.DatabaseInstanceId);
                var host = hosts.FirstOrDefault(h => db != null && h.Id == db.HostId);
                // Rows with a processor shortfall get a pale red background across every cell.
                var bg = result.ProcessorGap > 0 ? Colors.Red.Lighten5 : Colors.White;

                table.Cell().Background(bg).Padding(3).Text(db?.InstanceName ?? "—").FontSize(8).Bold();
                table.Cell().Background(bg).Padding(3).Text(host?.Hostname ?? "—").FontSize(8);
                table.Cell().Background(bg).Padding(3).Text(db != null ? FormatEdition(db.Edition) : "—").FontSize(7);
                table.Cell().Background(bg).Padding(3).Text($"{result.EffectiveCores}").FontSize(8);
                table.Cell().Background(bg).Padding(3).Text($"{result.CoreFactor:N2}").FontSize(8);
                table.Cell().Background(bg).Padding(3).Text($"{result.ProcessorsRequired:N0}").FontSize(8);
                table.Cell().Background(bg).Padding(3).Text($"{result.ProcessorsOwned}").FontSize(8);
                // A positive gap prints as a negative count in red, so a gap of 4 shows "-4". Zero
                // or less shows a green check mark.
                table.Cell().Background(bg).Padding(3).Text(result.ProcessorGap > 0 ? $"-{result.ProcessorGap}" : "✓").FontSize(8).Bold()
                    .FontColor(result.ProcessorGap > 0 ? Colors.Red.Medium : Colors.Green.Medium);
                table.Cell().Background(bg).Padding(3).Text($"{result.CompliancePercent:N1}%").FontSize(8)
                    .FontColor(result.CompliancePercent >= 90 ? Colors.Green.Medium : Colors.Red.Medium);
                table.Cell().Background(bg).Padding(3).Text($"${result.TotalExposureUSD:N0}").FontSize(8).Bold();
                table.Cell().Background(bg).Padding(3).Text(TranslateRisk(result.RiskLevel)).FontSize(7)
                    .FontColor(RiskColor(result.RiskLevel));
            }
        });
    }

    private void ComposeOptionGaps(ColumnDescriptor col, IReadOnlyList<ComplianceResult> results)
    {
        // Gaps from all results go into one list, each tagged with its database name. The name
        // comes from the result's DatabaseInstance navigation property, not from a databases list.
        var allGaps = new List<(string DbName, Core.ValueObjects.OptionGap Gap)>();
        foreach (var r in results.Where(r => !string.IsNullOrEmpty(r.OptionGapsJson)))
        {
            // A result whose JSON cannot be deserialized is skipped without any output, so one bad
            // entry does not stop the section.
            try
            {
                var gaps = JsonSerializer.Deserialize<List<Core.ValueObjects.OptionGap>>(r.OptionGapsJson);
                if (gaps != null)
                    allGaps.AddRange(gaps.Select(g => (r.DatabaseInstance?.InstanceName ?? "—", g)));
            }
            catch { }
        }

        // With no gaps, the section returns before drawing anything, including its heading.
        if (!allGaps.Any()) return;

        col.Item().Text(T("options_title")).FontSize(14).Bold().FontColor(Colors.Blue.Darken2);

        // The total is the sum of every gap's TotalExposure, so gaps of 10,000 and 5,000 print
        // $15,000.
        var totalOptExposure = allGaps.Sum(g => g.Gap.TotalExposure);
        col.Item().Text($"{T("total_option_exposure")}: ${totalOptExposure:N0}")
            .FontSize(10).Bold().FontColor(Colors.Red.Medium);

        col.Item().Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                // These six widths pair with the six headers below.
                c.RelativeColumn(1.5f); c.RelativeColumn(2f); c.RelativeColumn(2f);
                c.RelativeColumn(1f); c.RelativeColumn(0.8f); c.RelativeColumn(1.2f);
            });

            var headers = new[] { T("database"), T("option_pack"), T("trigger_feature"), T("price_proc"), T("processors"), T("exposure") };
            table.Header(header =>
            {
                foreach (var h in headers)
                    header.Cell().Background(Colors.Red.Darken3).Padding(4)
                        .Text(h).FontSize(7).Bold().FontColor(Colors.White);
            });

            // Gaps from all databases are mixed together and ordered by exposure, largest first.
            foreach (var (dbName, gap) in allGaps.OrderByDescending(g => g.Gap.TotalExposure))
            {
                table.Cell().Padding(3).Text(dbName).FontSize(8);
                table.Cell().Padding(3).Text(gap.OptionName).FontSize(8).Bold();
                table.Cell().Padding(3).Text(gap.TriggerFeature).FontSize(8);
                table.Cell().Padding(3).Text($"${gap.PricePerProcessor:N0}").FontSize(8);
                table.Cell().Padding(3).Text($"{gap.ProcessorsAffected}").FontSize(8);
                table.Cell().Padding(3).Text($"${gap.TotalExposure:N0}").FontSize(8).Bold()
                    .FontColor(Colors.Red.Medium);
            }
        });
    }
}
