/*
 * Renders the middleware, Java, cloud, compliance-trend and scan-history sections of the audit PDF
 * with QuestPDF, each appended to the caller's column. Every section starts with a bold blue
 * heading localized through T. Most build their table the same way: relative column widths, a blue
 * header row, then cells added one after another. QuestPDF fills those cells row by row, so each
 * item must add exactly as many cells as there are columns, in header order. The trend section
 * hands its table to ComposeRecentTrendsTable.
 */
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace LordaVan.Reports.Generators;

public sealed partial class AuditReportGenerator
{
    private void ComposeMiddleware(ColumnDescriptor col,
        IReadOnlyList<MiddlewareInstance> middleware)
    {
        col.Item().Text(T("mw_title")).Bold().FontSize(14)
            .FontColor(Colors.Blue.Darken2);

        col.Item().Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                // The widths are relative: these seven add up to 8 units, so the product column
                // takes 2/8, or 25%, of the table width.
                c.RelativeColumn(2); c.RelativeColumn(1); c.RelativeColumn(1.5f);
                c.RelativeColumn(0.7f); c.RelativeColumn(0.8f); c.RelativeColumn(0.8f);
                c.RelativeColumn(1.2f);
            });

            // The order here must match the order of the cells added per item below, or values
            // land under the wrong heading.
            var headers = new[]
            {
                T("product"), T("version"), T("host"),
                T("port"), T("status"), T("processors"), T("exposure")
            };
            // QuestPDF repeats header cells at the top of each page when the table runs onto
            // another page.
            table.Header(header =>
            {
                foreach (var h in headers)
                    header.Cell().Background(Colors.Blue.Darken2)
                        .Padding(4).Text(h).Bold().FontSize(7).FontColor(Colors.White);
            });

            // Seven cells per instance complete one row; adding or dropping a cell shifts every
            // later row.
            foreach (var m in middleware)
            {
                table.Cell().Padding(3).Text(m.ProductName).FontSize(8);
                table.Cell().Padding(3).Text(m.Version).FontSize(8);
                // A missing host or hostname prints a dash so the cell is never empty.
                table.Cell().Padding(3).Text(m.Host?.Hostname ?? "—").FontSize(8);
                // A null port prints as 0 rather than a blank.
                table.Cell().Padding(3).Text($"{m.Port ?? 0}").FontSize(8);
                table.Cell().Padding(3).Text(TranslateStatus(m.Status.ToString())).FontSize(8);
                table.Cell().Padding(3).Text($"{m.ProcessorsRequired ?? 0}").FontSize(8);
                // The leading "$" is literal text and N0 adds group separators with no decimals,
                // so 12345.6 shows as "$12,346" under en-US culture. The lifted comparison is
                // false for null, so a null or zero exposure is coloured green and only a positive
                // one red.
                table.Cell().Padding(3)
                    .Text($"${m.EstimatedExposureUSD ?? 0:N0}")
                    .FontSize(8).Bold()
                    .FontColor(m.EstimatedExposureUSD > 0 ? Colors.Red.Medium : Colors.Green.Medium);
            }
        });
    }

    private void ComposeJava(ColumnDescriptor col,
        IReadOnlyList<JavaInstallation> javaInstalls)
    {
        col.Item().Text(T("java_title")).Bold().FontSize(14)
            .FontColor(Colors.Blue.Darken2);

        // Nulls count as 0, so an empty list or one with no costs totals 0 and the summary line
        // turns green.
        var totalJavaCost = javaInstalls.Sum(j => j.EstimatedAnnualCostUSD ?? 0);
        // The count covers every installation, including those with no cost estimate.
        col.Item().Text($"{javaInstalls.Count} {T("installations")} — " +
            $"{T("est_annual_cost")}: ${totalJavaCost:N0}")
            .FontSize(9).FontColor(totalJavaCost > 0 ? Colors.Red.Medium : Colors.Green.Medium);

        col.Item().Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                c.RelativeColumn(1.5f); c.RelativeColumn(1.5f); c.RelativeColumn(1.5f);
                c.RelativeColumn(0.7f); c.RelativeColumn(0.8f); c.RelativeColumn(1); c.RelativeColumn(2);
            });

            var headers = new[]
            {
                T("host"), T("version"), T("distribution"), T("oracle_q"), T("license_q"),
                T("cost_yr"), T("remediation")
            };
            table.Header(header =>
            {
                foreach (var h in headers)
                    header.Cell().Background(Colors.Blue.Darken2)
                        .Padding(4).Text(h).Bold().FontSize(7).FontColor(Colors.White);
            });

            foreach (var j in javaInstalls)
            {
                // Each cell sets its own background because table cells are separate elements;
                // setting it on all seven shades the whole row orange when a licence is required.
                var rowColor = j.RequiresLicense ? Colors.Orange.Lighten5 : Colors.White;
                table.Cell().Background(rowColor).Padding(3).Text(j.Host?.Hostname ?? "—").FontSize(8);
                table.Cell().Background(rowColor).Padding(3).Text(j.JavaVersion).FontSize(8);
                table.Cell().Background(rowColor).Padding(3).Text(j.Distribution.ToString()).FontSize(8);
                table.Cell().Background(rowColor).Padding(3).Text(j.IsOracleJava ? T("yes") : T("no")).FontSize(8);
                table.Cell().Background(rowColor).Padding(3)
                    .Text(j.RequiresLicense ? T("required") : T("free"))
                    .FontSize(7).Bold()
                    .FontColor(j.RequiresLicense ? Colors.Red.Medium : Colors.Green.Medium);
                table.Cell().Background(rowColor).Padding(3)
                    .Text($"${j.EstimatedAnnualCostUSD ?? 0:N0}").FontSize(8);
                // The remediation text appears only on rows that need a licence; other rows show a
                // dash.
                table.Cell().Background(rowColor).Padding(3)
                    .Text(j.RequiresLicense ? T("java_remediation") : "—").FontSize(7);
            }
        });
    }

    private void ComposeCloud(ColumnDescriptor col,
        IReadOnlyList<CloudOracleInstance> cloudInstances)
    {
        col.Item().Text(T("cloud_title")).Bold().FontSize(14)
            .FontColor(Colors.Blue.Darken2);

        col.Item().Table(table =>
        {
            // Eight columns, so each cloud instance below must add eight cells.
            table.ColumnsDefinition(c =>
            {
                c.RelativeColumn(1.5f); c.RelativeColumn(1); c.RelativeColumn(1.2f); c.RelativeColumn(1.5f);
                c.RelativeColumn(0.7f); c.RelativeColumn(1); c.RelativeColumn(1); c.RelativeColumn(1.2f);
            });

            var headers = new[]
            {
                T("instance"), T("provider"), T("region"), T("type"),
                T("vcpus"), T("license"), T("monthly_cost"), T("byol_savings")
            };
            table.Header(header =>
            {
                foreach (var h in headers)
                    header.Cell().Background(Colors.Blue.Darken2)
                        .Padding(4).Text(h).Bold().FontSize(7).FontColor(Colors.White);
            });

            foreach (var c in cloudInstances)
            {
                table.Cell().Padding(3).Text(c.InstanceName).FontSize(8).Bold();
                table.Cell().Padding(3).Text(c.Provider.ToString()).FontSize(8);
                table.Cell().Padding(3).Text(c.Region).FontSize(8);
                table.Cell().Padding(3).Text(c.InstanceClass).FontSize(7);
                table.Cell().Padding(3).Text($"{c.VCPUs}").FontSize(8);
                table.Cell().Padding(3).Text(c.LicenseModel.ToString()).FontSize(7);
                table.Cell().Padding(3)
                    .Text($"${c.EstimatedMonthlyCloudCostUSD:N0}").FontSize(8);
                // A missing savings value shows a dash instead of "$0/yr". The text is green
                // whether or not a value is present.
                table.Cell().Padding(3)
                    .Text(c.BYOLSavingsUSD.HasValue ? $"${c.BYOLSavingsUSD:N0}/yr" : "—")
                    .FontSize(8).FontColor(Colors.Green.Darken1);
            }
        });
    }

    private void ComposeTrendSummary(ColumnDescriptor col,
        IReadOnlyList<ComplianceTrend> trends)
    {
        col.Item().Text(T("trend_title")).Bold().FontSize(14)
            .FontColor(Colors.Blue.Darken2);

        // Picks the 14 most recent trend points, then sorts them back into ascending order so the
        // table reads oldest to newest. With 30 points, the latest 14 are kept, earliest first.
        var recent = trends.OrderByDescending(t => t.Date).Take(14).OrderBy(t => t.Date).ToList();
        col.Item().Table(table => ComposeRecentTrendsTable(table, recent));
    }

    private void ComposeScanHistory(ColumnDescriptor col,
        IReadOnlyList<ScanSnapshot> scans)
    {
        col.Item().Text(T("scan_title")).Bold().FontSize(14)
            .FontColor(Colors.Blue.Darken2);
        // This count covers all scans passed in, although the table below lists at most 20.
        col.Item().Text($"{scans.Count} {T("scan_completed").ToLower()}")
            .FontSize(9).FontColor(Colors.Grey.Darken1);

        col.Item().Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                c.RelativeColumn(1.5f); c.RelativeColumn(2); c.RelativeColumn(1.5f);
                c.RelativeColumn(0.8f); c.RelativeColumn(0.8f); c.RelativeColumn(1.5f);
            });

            var headers = new[]
            {
                T("scan_date"), T("database"), T("host"),
                T("status"), T("scan_duration"), T("scan_hash")
            };
            table.Header(header =>
            {
                foreach (var h in headers)
                    header.Cell().Background(Colors.Blue.Darken2)
                        .Padding(4).Text(h).Bold().FontSize(7).FontColor(Colors.White);
            });

            // Only the 20 latest scans are shown, newest first.
            foreach (var s in scans.OrderByDescending(s => s.ScanStartedAt).Take(20))
            {
                table.Cell().Padding(3).Text(s.ScanStartedAt.ToString("yyyy-MM-dd HH:mm")).FontSize(8);
                table.Cell().Padding(3).Text(s.DatabaseInstance?.InstanceName ?? "—").FontSize(8).Bold();
                table.Cell().Padding(3).Text(s.DatabaseInstance?.Host?.Hostname ?? "—").FontSize(8);
                // The status column always shows the completed label and is not read from the
                // snapshot.
                table.Cell().Padding(3).Text(T("scan_completed")).FontSize(7)
                    .FontColor(Colors.Green.Medium);
                // Dividing by 1000.0 keeps fractional seconds even if the duration is an integer,
                // so 1500 ms shows as "1.5s".
                table.Cell().Padding(3).Text($"{s.ScanDurationMs / 1000.0:N1}s").FontSize(8);
                // Shows at most the first 16 characters of the hash. Math.Min keeps Substring in
                // range for shorter hashes, which are shown whole, and a null hash shows a dash.
                table.Cell().Padding(3)
                    .Text(s.SnapshotHash?.Substring(0, Math.Min(16, s.SnapshotHash?.Length ?? 0)) ?? "—")
                    .FontSize(7).FontColor(Colors.Grey.Medium);
            }
        });
    }
}
