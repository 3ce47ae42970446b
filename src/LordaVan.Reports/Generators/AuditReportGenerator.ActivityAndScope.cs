/*
 * Renders five sections of the audit PDF into a QuestPDF column: what-if scenarios, compliance
 * alerts, the audit log, analysis scope and methodology. Each method appends items to the
 * ColumnDescriptor the caller passes in, so the order of the caller's calls sets the order of
 * sections on the page. Labels come from translation keys through T, while alert and audit text
 * goes through TranslateMessage with the generator's _lang field. Every table follows one pattern:
 * column widths first, then a coloured header row, then cells filled left to right, so each row
 * must supply exactly as many cells as there are columns.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using LordaVan.Reports.Helpers;
using static LordaVan.Reports.Helpers.ReportTranslationHelper;

namespace LordaVan.Reports.Generators;

public sealed partial class AuditReportGenerator
{
    private void ComposeWhatIf(ColumnDescriptor col,
        IReadOnlyList<WhatIfScenario> scenarios)
    {
        // Only scenarios that are not archived and are calculated are shown; if none remain, the
        // section is skipped entirely, title included, whereas alerts and the audit log always
        // print a title and count.
        var calculated = scenarios.Where(s => !s.IsArchived && s.IsCalculated).ToList();
        if (!calculated.Any()) return;

        col.Item().Text(T("whatif_title")).FontSize(14).Bold().FontColor(Colors.Blue.Darken2);

        col.Item().Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                c.RelativeColumn(2);    // Scenario
                c.RelativeColumn(2.5f); // Description
                c.RelativeColumn(1.2f); // Current Exp
                c.RelativeColumn(1.2f); // Projected Exp
                c.RelativeColumn(1);    // Savings
                c.RelativeColumn(1);    // Current Compl
                c.RelativeColumn(1);    // Projected Compl
                c.RelativeColumn(0.8f); // Status
            });

            var headers = new[] { T("scenario"), T("description"), T("current_exp"), T("projected_exp"), T("savings"), T("current_compl"), T("projected_compl"), T("status") };
            table.Header(header =>
            {
                foreach (var h in headers)
                    header.Cell().Background(Colors.Blue.Darken2).Padding(4)
                        .Text(h).FontSize(7).Bold().FontColor(Colors.White);
            });

            // Sorted by savings, highest first, with null savings ranked as 0; savings of 500,
            // null and -200 come out in that order, and a null ties with an actual 0.
            foreach (var s in calculated.OrderByDescending(s => s.SavingsUSD ?? 0))
            {
                // Eight cells per scenario match the eight columns defined above; a missing or
                // extra cell would shift every following row out of alignment.
                table.Cell().Padding(3).Text(s.Name).FontSize(8).Bold();
                table.Cell().Padding(3).Text(s.Description ?? "—").FontSize(7);
                table.Cell().Padding(3).Text(s.CurrentExposureUSD.HasValue ? $"${s.CurrentExposureUSD:N0}" : "—").FontSize(8);
                table.Cell().Padding(3).Text(s.ProjectedExposureUSD.HasValue ? $"${s.ProjectedExposureUSD:N0}" : "—").FontSize(8);
                // The lifted comparison is false when SavingsUSD is null, so null, zero and
                // negative savings are grey and only positive savings are green.
                table.Cell().Padding(3).Text(s.SavingsUSD.HasValue ? $"${s.SavingsUSD:N0}" : "—").FontSize(8).Bold().FontColor(s.SavingsUSD > 0 ? Colors.Green.Darken1 : Colors.Grey.Medium);
                table.Cell().Padding(3).Text(s.CurrentCompliancePercent.HasValue ? $"{s.CurrentCompliancePercent:N1}%" : "—").FontSize(8);
                table.Cell().Padding(3).Text(s.ProjectedCompliancePercent.HasValue ? $"{s.ProjectedCompliancePercent:N1}%" : "—").FontSize(8);
                // Because the list was filtered on IsCalculated, every row here takes the
                // calculated label and green colour.
                table.Cell().Padding(3).Text(s.IsCalculated ? T("calculated") : T("not_calculated")).FontSize(7).FontColor(s.IsCalculated ? Colors.Green.Medium : Colors.Grey.Medium);
            }
        });
    }

    private void ComposeAlerts(ColumnDescriptor col,
        IReadOnlyList<ComplianceAlert> alerts)
    {
        col.Item().Text(T("alerts_title")).FontSize(14).Bold().FontColor(Colors.Blue.Darken2);
        // The count covers all alerts passed in, even though the table below lists at most 30 of
        // them.
        col.Item().Text($"{alerts.Count} {T("events")}").FontSize(9).FontColor(Colors.Grey.Darken1);

        col.Item().Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                c.RelativeColumn(1.5f);  // Date
                c.RelativeColumn(0.8f);  // Severity
                c.RelativeColumn(1.5f);  // Title
                c.RelativeColumn(3);     // Message
                c.RelativeColumn(0.8f);  // Status
            });

            var headers = new[] { T("date"), T("severity"), T("title"), T("message"), T("status") };
            table.Header(header =>
            {
                foreach (var h in headers)
                    header.Cell().Background(Colors.Orange.Darken2).Padding(4)
                        .Text(h).FontSize(7).Bold().FontColor(Colors.White);
            });

            // Shows the 30 most recent alerts by CreatedAt; older ones are counted above but not
            // listed.
            foreach (var a in alerts.OrderByDescending(a => a.CreatedAt).Take(30))
            {
                // Critical, Error and Warning get their own colours; any other severity value
                // falls through to blue.
                var sevColor = a.Severity switch
                {
                    AlertSeverity.Critical => Colors.Red.Darken2,
                    AlertSeverity.Error => Colors.Red.Medium,
                    AlertSeverity.Warning => Colors.Orange.Medium,
                    _ => Colors.Blue.Medium,
                };

                // Dismissed takes precedence over read, so a dismissed alert that was also read
                // shows as dismissed; only an alert with neither flag shows as active.
                var status = a.IsDismissed ? T("alert_dismissed") : a.IsRead ? T("alert_read") : T("alert_active");

                table.Cell().Padding(3).Text(a.CreatedAt.ToString("yyyy-MM-dd HH:mm")).FontSize(8);
                table.Cell().Padding(3).Text(a.Severity.ToString()).FontSize(7).FontColor(sevColor).Bold();
                // Title and message pass through TranslateMessage with the report language, while
                // the severity cell prints the enum name untranslated.
                table.Cell().Padding(3).Text(ReportTranslationHelper.TranslateMessage(a.Title, _lang)).FontSize(8).Bold();
                table.Cell().Padding(3).Text(ReportTranslationHelper.TranslateMessage(a.Message, _lang)).FontSize(7);
                table.Cell().Padding(3).Text(status).FontSize(7);
            }
        });
    }

    private void ComposeAuditLog(ColumnDescriptor col,
        IReadOnlyList<AuditLogEntry> logs)
    {
        col.Item().Text(T("audit_title")).FontSize(14).Bold().FontColor(Colors.Blue.Darken2);
        // As with alerts, the count is for every entry passed in, while the table holds only the
        // newest 30.
        col.Item().Text($"{logs.Count} {T("events")}").FontSize(9).FontColor(Colors.Grey.Darken1);

        col.Item().Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                c.RelativeColumn(1.5f);  // Timestamp
                c.RelativeColumn(1.2f);  // Action
                c.RelativeColumn(1);     // Actor
                c.RelativeColumn(3);     // Description
            });

            var headers = new[] { T("audit_time"), T("audit_action"), T("audit_actor"), T("audit_desc") };
            table.Header(header =>
            {
                foreach (var h in headers)
                    header.Cell().Background(Colors.Blue.Darken2).Padding(4)
                        .Text(h).FontSize(7).Bold().FontColor(Colors.White);
            });

            // Newest first, capped at 30 rows; four cells per entry match the four columns.
            foreach (var l in logs.OrderByDescending(l => l.CreatedAt).Take(30))
            {
                table.Cell().Padding(3).Text(l.CreatedAt.ToString("yyyy-MM-dd HH:mm")).FontSize(8);
                table.Cell().Padding(3).Text(l.Action.ToString()).FontSize(7).Bold();
                // Actor is printed as stored, without translation, unlike the description cell.
                table.Cell().Padding(3).Text(l.Actor).FontSize(7);
                table.Cell().Padding(3).Text(ReportTranslationHelper.TranslateMessage(l.Description, _lang)).FontSize(7);
            }
        });
    }

    // ============ Analysis Scope ============
    private void ComposeAnalysisScope(ColumnDescriptor col, Organization org,
        IReadOnlyList<OracleDatabaseInstance> databases,
        IReadOnlyList<DiscoveredHost> hosts,
        DateTime now)
    {
        col.Item().PaddingTop(10).Text(T("scope_title"))
            .FontSize(16).Bold().FontColor(Colors.Blue.Darken2);

        // Null or empty organisation fields become an em dash placeholder; the license metric
        // alone falls back to "Processor" instead.
        var companyName = !string.IsNullOrEmpty(org.CompanyName) ? org.CompanyName : "—";
        var industry = !string.IsNullOrEmpty(org.Industry) ? org.Industry : "—";
        var country = !string.IsNullOrEmpty(org.Country) ? org.Country : "—";
        var metric = !string.IsNullOrEmpty(org.LicenseMetric) ? org.LicenseMetric : "Processor";
        var csi = !string.IsNullOrEmpty(org.OracleCsi) ? org.OracleCsi : "—";
        var contact = !string.IsNullOrEmpty(org.ContactPerson) ? org.ContactPerson : "—";
        var email = !string.IsNullOrEmpty(org.ContactEmail) ? org.ContactEmail : "—";
        var phone = !string.IsNullOrEmpty(org.ContactPhone) ? org.ContactPhone : "—";
        // An employee count of zero or below is treated as unknown and becomes the placeholder.
        var employees = org.EmployeeCount > 0 ? org.EmployeeCount.ToString() : "—";
        var notes = !string.IsNullOrEmpty(org.Notes) ? org.Notes : "—";

        col.Item().Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                // The label column is fixed at 180 points and the value column takes the remaining
                // width.
                c.ConstantColumn(180);
                c.RelativeColumn();
            });

            // Each call adds one label cell and one value cell, filling exactly one row of the
            // two-column table.
            void Row(string label, string value)
            {
                table.Cell().Padding(3).Text(label).FontSize(8).Bold().FontColor(Colors.Grey.Darken1);
                table.Cell().Padding(3).Text(value).FontSize(8);
            }

            Row(T("lbl_company"), companyName);
            Row(T("lbl_industry"), industry);
            Row(T("lbl_country"), country);
            // Optional rows are detected by comparing against the placeholder, so contact, email,
            // phone, employees and notes are omitted when empty, while company, industry, country,
            // metric and CSI always appear, showing the dash when unset.
            if (contact != "—") Row(T("lbl_contact"), contact);
            if (email != "—") Row(T("lbl_email"), email);
            if (phone != "—") Row(T("lbl_phone"), phone);
            Row(T("lbl_metric"), metric);
            Row(T("lbl_csi"), csi);
            if (employees != "—") Row(T("lbl_employees"), employees);
            // The UTC suffix is literal text in the format string; the value is not converted, so
            // the label is accurate only if the caller passes a UTC time.
            Row(T("lbl_analysis_date"), now.ToString("yyyy-MM-dd HH:mm UTC"));
            // Server and database counts are simply the sizes of the lists handed in.
            Row(T("lbl_servers_analyzed"), hosts.Count.ToString());
            Row(T("lbl_dbs_analyzed"), databases.Count.ToString());
            Row(T("lbl_report_tool"), "LordaVan Desktop v2.5");
            if (notes != "—") Row(T("lbl_notes"), notes);
        });
    }

    // ============ Methodology ============
    private void ComposeMethodology(ColumnDescriptor col)
    {
        // The title, two translated paragraphs and a source table are appended in that order, with
        // small top padding separating them.
        col.Item().PaddingTop(8).Text(T("methodology_title"))
            .FontSize(14).Bold().FontColor(Colors.Blue.Darken2);

        col.Item().PaddingTop(3).Text(T("methodology_p1"))
            .FontSize(8).FontColor(Colors.Grey.Darken2).LineHeight(1.2f);

        col.Item().PaddingTop(3).Text(T("methodology_p2"))
            .FontSize(8).FontColor(Colors.Grey.Darken2).LineHeight(1.2f);

        col.Item().PaddingTop(4).Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                c.RelativeColumn(2); // Component
                c.RelativeColumn(1); // Source
                c.RelativeColumn(3); // Description
            });

            table.Header(h =>
            {
                h.Cell().Background(Colors.Blue.Darken2).Padding(3)
                    .Text(T("meth_component")).FontSize(7).Bold().FontColor(Colors.White);
                h.Cell().Background(Colors.Blue.Darken2).Padding(3)
                    .Text(T("meth_source")).FontSize(7).Bold().FontColor(Colors.White);
                h.Cell().Background(Colors.Blue.Darken2).Padding(3)
                    .Text(T("meth_description")).FontSize(7).Bold().FontColor(Colors.White);
            });

            // Component and source are printed as literal English text; only the description is
            // looked up by translation key.
            void Row(string comp, string src, string key)
            {
                table.Cell().Padding(3).Text(comp).FontSize(7).Bold();
                table.Cell().Padding(3).Text(src).FontSize(7);
                table.Cell().Padding(3).Text(T(key)).FontSize(7);
            }

            // Six fixed rows pair each data component with the script or table it comes from; the
            // descriptions come from keys meth_r1 to meth_r6.
            Row("Edition & Version", "version.sql", "meth_r1");
            Row("CPU Topology", "cpu_count.sql", "meth_r2");
            Row("Feature Usage", "dba_feature_usage.sql", "meth_r3");
            Row("Option Enablement", "v$option.sql", "meth_r4");
            Row("Installed Components", "registry.sql", "meth_r5");
            Row("Core Factor", "Oracle Core Factor Table", "meth_r6");
        });
    }
}
