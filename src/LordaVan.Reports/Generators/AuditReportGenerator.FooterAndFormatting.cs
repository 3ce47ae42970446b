/*
 * Renders the footer that QuestPDF repeats on each page and holds small formatting and translation
 * helpers for the rest of the generator. ComposeFooter reads shared report state (_highestRisk,
 * _totalExposure, _compliancePercent, _compliantCount, _dbCount) kept elsewhere in the class, so
 * that state must be filled in before pages are laid out. Visible labels come from T lookups keyed
 * by string; the risk and status helpers map values onto those keys.
 */
using LordaVan.Core.Enums;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace LordaVan.Reports.Generators;

/// <summary>
/// PDF report generator using QuestPDF, with localized report text.
/// </summary>
public sealed partial class AuditReportGenerator
{
    /// <summary>
    /// Language code for the report, starting as English; nothing in this file reads it.
    /// </summary>
    private string _lang = "en";

    // ━━━ LAYOUT HELPERS ━━━

    /// <summary>Summary bar at the bottom of each PDF page.</summary>
    private void ComposeFooter(IContainer container)
    {
        container.Column(col =>
        {
            // Color accent bar matching the overall risk level
            var riskColor = _highestRisk switch
            {
                RiskLevel.Critical => Colors.Red.Darken1,
                RiskLevel.High => Colors.Orange.Darken1,
                RiskLevel.Medium => Colors.Orange.Lighten1,
                _ => Colors.Green.Medium
            };
            // One million or more is scaled to millions with one decimal and an M suffix, so
            // 2,500,000 shows as $2.5M, while 750,000 shows as $750,000. Both branches use the
            // current culture's N formatting, unlike the invariant F helpers below.
            var exposureStr = _totalExposure >= 1_000_000
                ? $"${_totalExposure / 1_000_000:N1}M" : $"${_totalExposure:N0}";
            // The background tint is chosen separately from the accent colour; High and Medium
            // share an orange accent but get different tints.
            var bgColor = _highestRisk switch
            {
                RiskLevel.Critical => "#FEF2F2",
                RiskLevel.High => "#FFF7ED",
                RiskLevel.Medium => "#FFFBEB",
                _ => "#F0FDF4"
            };

            // Top border, tint and padding stack in this order, so the coloured line sits above
            // the tinted band.
            col.Item()
                .BorderTop(2).BorderColor(riskColor)
                .PaddingTop(5).PaddingBottom(4)
                .Background(bgColor)
                .Padding(4)
                .Row(bar =>
                {
                    // Single-line compact summary: exposure · risk · compliance · compliant/total
                    bar.RelativeItem().Text(t =>
                    {
                        // Risk colored dot
                        t.Span("●  ").FontSize(10).FontColor(riskColor);
                        // Exposure amount
                        t.Span(exposureStr).Bold().FontSize(9).FontColor(riskColor);
                        t.Span($"  {T("total_exposure")}").FontSize(7).FontColor(Colors.Grey.Darken1);

                        // Wide spacer spans separate the four summary groups on a single line.
                        t.Span("        ").FontSize(7);
                        t.Span("⚡ ").FontSize(9);
                        t.Span(TranslateRisk(_highestRisk)).Bold().FontSize(9).FontColor(riskColor);
                        t.Span($"  {T("risk_rating")}").FontSize(7).FontColor(Colors.Grey.Darken1);

                        t.Span("        ").FontSize(7);
                        t.Span("📊 ").FontSize(9);
                        // The 90% threshold is inclusive: 90.0 shows green and 89.9 shows red.
                        t.Span($"{_compliancePercent:N1}%").Bold().FontSize(9)
                            .FontColor(_compliancePercent >= 90 ? Colors.Green.Medium : Colors.Red.Medium);
                        t.Span($"  {T("compliance")}").FontSize(7).FontColor(Colors.Grey.Darken1);

                        t.Span("        ").FontSize(7);
                        t.Span("🖥 ").FontSize(9);
                        // Shown as a raw fraction with no division, so a zero database count
                        // prints 0/0.
                        t.Span($"{_compliantCount}/{_dbCount}").Bold().FontSize(9).FontColor(Colors.Grey.Darken2);
                        t.Span($"  {T("compliant")}").FontSize(7).FontColor(Colors.Grey.Darken1);
                    });
                });

            // Bottom: brand, page numbers and confidentiality
            col.Item().PaddingTop(2).Row(row =>
            {
                row.RelativeItem().Text(t =>
                {
                    t.Span(T("footer_brand") + " | ").FontSize(7).FontColor(Colors.Grey.Medium);
                    t.Span(T("page") + " ").FontSize(7).FontColor(Colors.Grey.Medium);
                    // QuestPDF fills in the page number and the total page count at render time.
                    t.CurrentPageNumber().FontSize(7);
                    t.Span(" " + T("of") + " ").FontSize(7).FontColor(Colors.Grey.Medium);
                    t.TotalPages().FontSize(7);
                });
                // A fixed 180-point column on the right holds the confidentiality note, and the
                // brand and page text takes the remaining width.
                row.ConstantItem(180).AlignRight().Text(T("confidential_footer")).FontSize(7).FontColor(Colors.Grey.Medium);
            });
        });
    }

    // ━━━ UTILITY METHODS ━━━

    /// <summary>Formats a float value to 1 decimal place using invariant culture (never localized).</summary>
    private static string F(float v) => v.ToString("F1", System.Globalization.CultureInfo.InvariantCulture);
    /// <summary>Formats a double value to 1 decimal place using invariant culture (never localized).</summary>
    private static string F(double v) => v.ToString("F1", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>Maps risk level to a hex color code.</summary>
    private static string RiskColor(RiskLevel level) => level switch
    {
        RiskLevel.Critical => Colors.Red.Darken2,
        RiskLevel.High => Colors.Red.Medium,
        RiskLevel.Medium => Colors.Orange.Medium,
        _ => Colors.Green.Medium
    };

    /// <summary>Translates a RiskLevel enum to localized display text.</summary>
    private string TranslateRisk(RiskLevel level) => level switch
    {
        RiskLevel.Critical => T("risk_critical"),
        RiskLevel.High => T("risk_high"),
        RiskLevel.Medium => T("risk_medium"),
        _ => T("risk_low")
    };

    /// <summary>Translates a status string to localized display text.</summary>
    private string TranslateStatus(string status) => status switch
    {
        "Running" => T("status_running"),
        "Stopped" => T("status_stopped"),
        _ => status
    };

    /// <summary>
    /// Editions the switch does not list fall back to the enum member name. These labels are not
    /// passed through T, so they stay in English whatever the report language.
    /// </summary>
    private static string FormatEdition(Core.Enums.OracleEdition ed) => ed switch
    {
        Core.Enums.OracleEdition.EnterpriseEdition => "Enterprise Edition",
        Core.Enums.OracleEdition.StandardEdition2 => "Standard Edition 2",
        Core.Enums.OracleEdition.StandardEdition => "Standard Edition",
        _ => ed.ToString()
    };
}
