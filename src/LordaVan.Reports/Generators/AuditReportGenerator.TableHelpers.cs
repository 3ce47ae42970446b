/*
 * Builds reusable QuestPDF pieces for the audit report: a grey KPI box, label/value metric cells,
 * three-cell component rows and a seven-column table of recent compliance trends. The table
 * helpers only append cells in order to a table the caller owns, so the caller's column layout
 * must match the number of cells each call adds. Text keys for headers and descriptions go through
 * T, and risk values go through TranslateRisk and RiskColor.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using LordaVan.Core.Entities;

namespace LordaVan.Reports.Generators;

public sealed partial class AuditReportGenerator
{
    internal static void KpiBox(IContainer ct, string value, string label, string? color = null, string? subtitle = null)
    {
        ct.Background(Colors.Grey.Lighten4).Padding(8).AlignCenter().Column(c =>
        {
            var valTxt = c.Item().Text(value).FontSize(18).Bold();
            // Only "red", "green" and "orange" change the value colour; any other string or null
            // keeps the default.
            if (color == "red") valTxt.FontColor(Colors.Red.Medium);
            else if (color == "green") valTxt.FontColor(Colors.Green.Darken1);
            else if (color == "orange") valTxt.FontColor(Colors.Orange.Medium);
            c.Item().Text(label).FontSize(8).FontColor(Colors.Grey.Medium);
            // The subtitle line is added only when one is given, so boxes without it are one line
            // shorter.
            if (subtitle != null)
                c.Item().Text(subtitle).FontSize(6).FontColor(Colors.Grey.Lighten1);
        });
    }

    // ── Streaming helpers ────────────────────────────────────────

    private static void MetricCell(string label, string value, TableDescriptor table)
    {
        // Each call fills two consecutive cells, so a four-column table holds two metrics per row.
        table.Cell().Padding(4).Text(label).FontSize(9).Bold();
        table.Cell().Padding(4).Text(value).FontSize(9);
    }

    private void ComponentRow(string comp, string src, string descKey, TableDescriptor table)
    {
        table.Cell().BorderBottom(1).BorderColor(Colors.Grey.Lighten3)
            .Padding(3).Text(comp).FontSize(7);
        table.Cell().BorderBottom(1).BorderColor(Colors.Grey.Lighten3)
            .Padding(3).Text(src).FontSize(7);
        table.Cell().BorderBottom(1).BorderColor(Colors.Grey.Lighten3)
            .Padding(3).Text(T(descKey)).FontSize(7);
    }

    private void ComposeRecentTrendsTable(TableDescriptor table, List<ComplianceTrend> recent)
    {
        table.ColumnsDefinition(c =>
        {
            c.RelativeColumn(1.2f);
            c.RelativeColumn(0.6f);
            c.RelativeColumn(0.8f);
            c.RelativeColumn(1.2f);
            c.RelativeColumn(1f);
            c.RelativeColumn(1f);
            c.RelativeColumn(0.8f);
        });

        // These seven headers line up one-to-one with the seven column widths above.
        var headers = new[] { T("date"), T("dbs"), T("compliant"), T("exposure"), T("compliance_pct"), T("delta_exposure"), T("risk") };
        table.Header(header =>
        {
            foreach (var h in headers)
                header.Cell().Background(Colors.Blue.Darken2).Padding(4).Text(h).FontSize(7).Bold().FontColor(Colors.White);
        });

        foreach (var d in recent)
        {
            table.Cell().Padding(3).Text(d.Date.ToString("yyyy-MM-dd")).FontSize(8);
            table.Cell().Padding(3).Text($"{d.TotalDatabases}").FontSize(8);
            table.Cell().Padding(3).Text($"{d.CompliantDatabases}/{d.TotalDatabases}").FontSize(8);
            table.Cell().Padding(3).Text($"${d.TotalExposureUSD:N0}").FontSize(8);
            // At 90 percent or more the figure is green; below that it is red.
            table.Cell().Padding(3).Text($"{d.OverallCompliancePercent:N1}%").FontSize(8)
                .FontColor(d.OverallCompliancePercent >= 90 ? Colors.Green.Medium : Colors.Red.Medium);

            // A delta of 1500 shows "+$1,500" in red. A missing delta shows "—" in green, because
            // GetValueOrDefault yields 0, which is not above 0.
            var deltaText = d.ExposureDeltaUSD.HasValue
                ? $"{(d.ExposureDeltaUSD > 0 ? "+" : "")}${d.ExposureDeltaUSD:N0}"
                : "—";
            table.Cell().Padding(3).Text(deltaText).FontSize(8)
                .FontColor(d.ExposureDeltaUSD.GetValueOrDefault() > 0 ? Colors.Red.Medium : Colors.Green.Medium);

            table.Cell().Padding(3).Text(TranslateRisk(d.HighestRisk)).FontSize(7)
                .FontColor(RiskColor(d.HighestRisk));
        }
    }
}
