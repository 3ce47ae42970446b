/*
 * Builds a landscape A4 PDF audit report with QuestPDF from compliance results and inventory
 * lists, returned as bytes. Generate first stores summary figures in instance fields: database and
 * compliant counts, overall compliance percentage, highest risk, and exposure per source. It then
 * describes a page whose header, content and footer composers read those fields while GeneratePdf
 * lays the document out. The content composer stacks sections in a fixed order and adds each
 * optional one only when its list is non-null and non-empty. Since each call overwrites the shared
 * fields, calls on one instance must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using LordaVan.Core.Entities;
using LordaVan.Core.ValueObjects;
using LordaVan.Core.Enums;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace LordaVan.Reports.Generators;

/// <summary>
/// Generates an Oracle Database Compliance and Security Audit Report as PDF.
/// </summary>
public sealed partial class AuditReportGenerator
{
    /// <summary>
    /// Set per call when the language code is exactly "ar"; it chooses the font family and turns on
    /// right-to-left page content.
    /// </summary>
    private bool _isRtl = false;
    /// <summary>
    /// Stays null when no logo is found or loading fails, and the header then draws a text logo in
    /// its place.
    /// </summary>
    private byte[]? _logoBytes;

    /// <summary>
    /// These summary fields are written by Generate before the document is laid out and read by the
    /// composers during GeneratePdf. _totalExposure is the sum of the database, option, middleware
    /// and Java parts.
    /// </summary>
    private decimal _totalExposure;
    private decimal _compliancePercent;
    private RiskLevel _highestRisk;
    /// <summary>
    /// _dbCount counts the databases list, while _compliantCount counts results, so the two can
    /// describe lists of different lengths.
    /// </summary>
    private int _dbCount, _compliantCount;
    private decimal _optionExposure;
    private decimal _middlewareExposure, _javaExposure, _dbExposure;
    private int _optionCount;

    /// <summary>
    /// Looks up the key for the current language first, then for English, and finally returns the
    /// key itself, so a key missing from both shows as its raw text in the PDF.
    /// </summary>
    private string T(string key) =>
        Strings.TryGetValue((_lang, key), out var v) ? v :
        Strings.TryGetValue(("en", key), out var en) ? en : key;

    /// <summary>Load embedded or file logo for report header.</summary>
    private byte[]? LoadLogo()
    {
        // Any exception while reading a resource or file is traced and turned into null, so the
        // report still renders.
        try
        {
            // 1) Embedded resource (preferred for deployment)
            var asm = Assembly.GetExecutingAssembly();
            // Takes the first manifest resource whose name ends in logo.png, ignoring case, so a
            // name such as Something.Images.Logo.PNG matches.
            var resName = asm.GetManifestResourceNames()
                .FirstOrDefault(n => n.EndsWith("logo.png", StringComparison.OrdinalIgnoreCase));
            if (resName != null)
            {
                // GetManifestResourceStream can return null, hence the check before copying it
                // into a byte array.
                using var stream = asm.GetManifestResourceStream(resName);
                if (stream != null)
                {
                    using var ms = new MemoryStream();
                    stream.CopyTo(ms);
                    return ms.ToArray();
                }
            }

            // 2) Fallback: physical file next to executable
            var path = Path.Combine(AppContext.BaseDirectory, "logo.png");
            // The file next to the executable is tried before the wwwroot images folder, and the
            // first one that exists wins.
            if (File.Exists(path)) return File.ReadAllBytes(path);

            // 3) Fallback: wwwroot images directory
            path = Path.Combine(AppContext.BaseDirectory, "wwwroot", "images", "logo.png");
            if (File.Exists(path)) return File.ReadAllBytes(path);

            Trace.WriteLine("[LordaVan] Logo not found: embed as resource or place logo.png in app directory");
            return null;
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"[LordaVan] Logo loading failed: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Generate a complete audit report PDF.
    /// </summary>
    public byte[] Generate(
        Organization org,
        IReadOnlyList<ComplianceResult> results,
        IReadOnlyList<OracleDatabaseInstance> databases,
        IReadOnlyList<DiscoveredHost> hosts,
        IReadOnlyList<LicenseEntitlement>? entitlements = null,
        IReadOnlyList<LicenseRecommendation>? recommendations = null,
        IReadOnlyList<MiddlewareInstance>? middleware = null,
        IReadOnlyList<JavaInstallation>? javaInstalls = null,
        IReadOnlyList<CloudOracleInstance>? cloudInstances = null,
        IReadOnlyList<ComplianceTrend>? trends = null,
        IReadOnlyList<ScanSnapshot>? scanHistory = null,
        IReadOnlyList<AuditLogEntry>? auditLog = null,
        IReadOnlyList<WhatIfScenario>? whatIfScenarios = null,
        IReadOnlyList<ComplianceAlert>? alerts = null,
        string lang = "en")
    {
        // QuestPDF needs a license type set before it generates a document; this global setting is
        // applied again on every call.
        QuestPDF.Settings.License = LicenseType.Community;

        // Register font files manually for Arabic support
        var fontCandidates = new[] {
            "/usr/share/fonts/truetype/noto/NotoSansArabic-Regular.ttf",
            "/usr/share/fonts/truetype/noto/NotoSansArabic-Bold.ttf",
            "/usr/share/fonts/truetype/noto/NotoNaskhArabic-Regular.ttf",
            "/usr/share/fonts/truetype/noto/NotoNaskhArabic-Bold.ttf",
            "/usr/share/fonts/truetype/noto/NotoSans-Regular.ttf",
            "/usr/share/fonts/truetype/noto/NotoSans-Bold.ttf",
        };
        // Each font file that exists is registered from a stream; missing paths are skipped and
        // read or registration errors are swallowed, so generation goes on with whatever fonts did
        // load.
        foreach (var fp in fontCandidates)
        {
            try { if (File.Exists(fp)) { using var fs = File.OpenRead(fp); QuestPDF.Drawing.FontManager.RegisterFont(fs); } }
            catch { /* ignore font load failure */ }
        }
        _logoBytes = LoadLogo();
        // _lang must be set before layout because T reads it while the header and sections are
        // composed.
        _lang = lang;
        _isRtl = lang == "ar";
        _dbCount = databases.Count;
        // A result counts as compliant only when both its exposure and processor gap are zero. In
        // the next statement, results 100, 100 and 70 average to 90. If every result has zero gap
        // and zero exposure, 100 is forced even when one reports 95. With no databases the figure
        // is 0, and with databases but an empty results list, All is true and it reads 100.
        _compliantCount = results.Count(r => r.TotalExposureUSD == 0 && r.ProcessorGap == 0);
        // If compliant ÷ total == 100%, overall MUST be 100% — don't let averaging skew
        _compliancePercent = _dbCount > 0
            ? (results.All(r => r.ProcessorGap == 0 && r.TotalExposureUSD == 0)
                ? 100m
                : results.Average(r => r.CompliancePercent))
            : 0;
        // Max compares the enum by its underlying value; with no results the highest risk defaults
        // to Low.
        _highestRisk = results.Any() ? results.Max(r => r.RiskLevel) : RiskLevel.Low;
        _dbExposure = results.Sum(r => r.DatabaseExposureUSD);
        _optionExposure = results.Sum(r => r.OptionExposureUSD);
        // A null middleware or Java list, or a null estimate on an item, adds 0. Only Java
        // installs flagged RequiresLicense count toward exposure.
        _middlewareExposure = middleware?.Sum(m => m.EstimatedExposureUSD ?? 0) ?? 0;
        _javaExposure = javaInstalls?.Where(j => j.RequiresLicense).Sum(j => j.EstimatedAnnualCostUSD ?? 0) ?? 0;
        // For example, 10000 database plus 2500 option plus 0 middleware plus 1200 Java gives
        // 13700.
        _totalExposure = _dbExposure + _optionExposure + _middlewareExposure + _javaExposure;

        // Count option gaps
        _optionCount = 0;
        // The option gap count is the total length of each result's JSON array; a result whose
        // JSON fails to parse or yields null adds nothing and is skipped silently.
        foreach (var r in results.Where(r => !string.IsNullOrEmpty(r.OptionGapsJson)))
        {
            try
            {
                var gaps = JsonSerializer.Deserialize<List<OptionGap>>(r.OptionGapsJson!);
                if (gaps != null) _optionCount += gaps.Count;
            }
            catch { }
        }

        // One timestamp is captured so the header and the analysis scope section show the same
        // time.
        var now = DateTime.UtcNow;

        // The lambdas below only describe the document; they run when GeneratePdf performs layout,
        // reading the fields set above.
        var document = QuestPDF.Fluent.Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4.Landscape());
                page.Margin(30);
                // These family names must match fonts registered above for Arabic or Latin glyphs
                // to render in them.
                var fontFamily = _isRtl ? "Noto Naskh Arabic" : "Noto Sans";
                page.DefaultTextStyle(x => x.FontSize(9).FontColor(Colors.Grey.Darken3).FontFamily(fontFamily));
                if (_isRtl) page.ContentFromRightToLeft();

                page.Header().Element(c => ComposeHeader(c, org, now));

                // The content composer gets every input list plus the shared timestamp; optional
                // lists may still be null here.
                page.Content().Element(c => ComposeContent(c, org, results, databases, hosts,
                    entitlements, recommendations, middleware, javaInstalls, cloudInstances, trends, scanHistory, auditLog, whatIfScenarios, alerts, now));

                // The footer composer takes only the container, so anything it shows comes from
                // instance state.
                page.Footer().Element(ComposeFooter);
            });
        });

        // The PDF is written into memory and returned as a byte array; nothing is saved to disk.
        using var ms = new MemoryStream();
        document.GeneratePdf(ms);
        return ms.ToArray();
    }

    /// <summary>Composes the report header with LordaVan logo and company details.</summary>
    private void ComposeHeader(IContainer container, Organization org, DateTime now)
    {
        // CompanyName is preferred and Name is used when it is null or empty.
        var companyName = !string.IsNullOrEmpty(org.CompanyName) ? org.CompanyName : org.Name;
        container
            .BorderBottom(1).BorderColor(Colors.Grey.Lighten2)
            .PaddingBottom(8).Row(row =>
            {
                // The left side takes the width left over after the fixed 180-point right column;
                // the logo slot inside it is fixed at 140 points.
                row.RelativeItem().Row(innerRow =>
                {
                    if (_logoBytes != null)
                    {
                        // Real logo: size to fit width
                        innerRow.ConstantItem(140).AlignMiddle().Image(_logoBytes).FitWidth();
                    }
                    else
                    {
                        // Fallback text logo
                        innerRow.ConstantItem(140).AlignMiddle().Text("LordaVan")
                            .FontSize(20).Bold().FontColor(Colors.Blue.Darken2);
                    }
                });

                // Date, UTC time, the translated confidentiality label and the company name are
                // stacked on the right. The letters in " UTC" are not format specifiers, so they
                // print as written, and they match the value because now comes from UtcNow.
                row.ConstantItem(180).AlignRight().Column(col =>
                {
                    col.Item().Text(now.ToString("yyyy-MM-dd")).FontSize(10).FontColor(Colors.Grey.Darken1);
                    col.Item().Text(now.ToString("HH:mm:ss UTC")).FontSize(9).FontColor(Colors.Grey.Medium);
                    col.Item().PaddingTop(2).Text(T("confidential")).FontSize(8).Bold().FontColor(Colors.Red.Medium);
                    col.Item().Text(companyName).FontSize(8).FontColor(Colors.Grey.Medium);
                });
            });
    }

    /// <summary>Composes the main content area with all report sections.</summary>
    private void ComposeContent(IContainer container,
        Organization org,
        IReadOnlyList<ComplianceResult> results,
        IReadOnlyList<OracleDatabaseInstance> databases,
        IReadOnlyList<DiscoveredHost> hosts,
        IReadOnlyList<LicenseEntitlement>? entitlements,
        IReadOnlyList<LicenseRecommendation>? recommendations,
        IReadOnlyList<MiddlewareInstance>? middleware,
        IReadOnlyList<JavaInstallation>? javaInstalls,
        IReadOnlyList<CloudOracleInstance>? cloudInstances,
        IReadOnlyList<ComplianceTrend>? trends,
        IReadOnlyList<ScanSnapshot>? scanHistory,
        IReadOnlyList<AuditLogEntry>? auditLog,
        IReadOnlyList<WhatIfScenario>? whatIfScenarios,
        IReadOnlyList<ComplianceAlert>? alerts,
        DateTime now)
    {
        // Sections are 10 points apart. ShowEntire moves a section to the next page instead of
        // splitting it. Recommendations, alerts, scan history and the audit log get the column
        // itself, so they add their own items and can flow across pages. The executive summary,
        // scope, database detail, option gaps, methodology, exposure breakdown, disclaimer and
        // signatures always appear. The signature block receives scanHistory even when it is null.
        container.Column(col =>
        {
            col.Spacing(10);

            // ═══ 1. EXECUTIVE SUMMARY ═══
            col.Item().ShowEntire().Column(s => ComposeExecutiveSummary(s, results, databases, hosts));

            // ═══ 1b. ANALYSIS SCOPE ═══
            col.Item().ShowEntire().Column(s => ComposeAnalysisScope(s, org, databases, hosts, now));

            // ═══ 2. DATABASE COMPLIANCE DETAIL ═══
            col.Item().ShowEntire().Column(s => ComposeDatabaseDetail(s, results, databases, hosts));

            // ═══ 3. OPTION GAPS ═══
            col.Item().ShowEntire().Column(s => ComposeOptionGaps(s, results));

            // ═══ 3b. SERVERS / INFRASTRUCTURE ═══
            if (hosts.Count > 0)
                col.Item().ShowEntire().Column(s => ComposeServers(s, hosts));

            // ═══ 3c. VMWARE WARNING ═══
            if (results.Any(r => r.VmwareWarning))
                col.Item().ShowEntire().Column(s => ComposeVmwareWarning(s, results));

            // ═══ 3d. ENTITLEMENTS ═══
            if (entitlements?.Any() == true)
                col.Item().ShowEntire().Column(s => ComposeEntitlements(s, entitlements));

            // ═══ 3e. RECOMMENDATIONS ═══
            if (recommendations?.Any() == true)
                ComposeRecommendations(col, recommendations);

            // ═══ 4. MIDDLEWARE ═══
            if (middleware?.Any() == true)
                col.Item().ShowEntire().Column(s => ComposeMiddleware(s, middleware));

            // ═══ 5. JAVA ═══
            if (javaInstalls?.Any() == true)
                col.Item().ShowEntire().Column(s => ComposeJava(s, javaInstalls));

            // ═══ 6. CLOUD ═══
            if (cloudInstances?.Any() == true)
                col.Item().ShowEntire().Column(s => ComposeCloud(s, cloudInstances));

            // ═══ 7. WHAT-IF SCENARIOS ═══
            if (whatIfScenarios?.Any() == true)
                col.Item().ShowEntire().Column(s => ComposeWhatIf(s, whatIfScenarios));

            // ═══ 8. ALERTS ═══
            if (alerts?.Any() == true)
                ComposeAlerts(col, alerts);

            // ═══ 9. TRENDS ═══
            if (trends?.Any() == true)
                col.Item().ShowEntire().Column(s => ComposeTrendSummary(s, trends));

            // ═══ 10. SCAN HISTORY ═══
            if (scanHistory?.Any() == true)
                ComposeScanHistory(col, scanHistory);

            // ═══ 10b. AUDIT LOG ═══
            if (auditLog?.Any() == true)
                ComposeAuditLog(col, auditLog);

            // ═══ 11. METHODOLOGY ═══
            col.Item().ShowEntire().Column(s => ComposeMethodology(s));

            // ═══ 12. EXPOSURE BREAKDOWN ═══
            col.Item().ShowEntire().Column(s => ComposeExposureBreakdown(s));

            // ═══ 13. DISCLAIMER ═══
            col.Item().ShowEntire().Column(s => ComposeDisclaimerSection(s));

            // ═══ 14. SIGNATURES ═══
            col.Item().ShowEntire().Column(s => ComposeSignatureBlock(s, scanHistory));
        });
    }
}
