/*
 * Tests the PDF and Excel report generators against one shared fixture. PdfText renders the audit
 * PDF in a chosen language and flattens it to plain text, and Workbook renders the Excel report
 * and opens it with ClosedXML. Each fact then checks the company name, database names, exposure
 * figures, translated text or percentages as displayed in specific cells.
 */
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using LordaVan.Reports.Generators;
using UglyToad.PdfPig;

namespace LordaVan.Tests.Reports;

public class ReportGeneratorTests
{
    /// <summary>
    /// xUnit creates a new instance for each fact, so every test gets its own fixture and every
    /// generator call within a test reads the same data.
    /// </summary>
    private readonly ReportData _d = new();

    private string PdfText(string lang)
    {
        var pdf = new AuditReportGenerator().Generate(_d.Org, _d.Results, _d.Dbs, _d.Hosts, _d.Entitlements, _d.Recs, _d.Middleware, _d.Java,
            _d.Cloud, _d.Trends, _d.Scans, _d.Audit, _d.WhatIf, _d.Alerts, lang);
        using var doc = PdfDocument.Open(pdf);
        return string.Join("\n", doc.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))));
    }

    /// <summary>
    /// The report is read back from an in-memory copy of the generated bytes.
    /// </summary>
    private XLWorkbook Workbook() => new(new MemoryStream(new ExcelReportGenerator().Generate(_d.Org, _d.Results, _d.Dbs, _d.Hosts,
        entitlements: _d.Entitlements, middleware: _d.Middleware, javaInstalls: _d.Java, trends: _d.Trends, recommendations: _d.Recs,
        cloudInstances: _d.Cloud, whatIfScenarios: _d.WhatIf, alerts: _d.Alerts, scanHistory: _d.Scans, auditLog: _d.Audit)));

    [Fact]
    public void PdfReport_HoldsCompanyDatabasesAndTotalExposure_InGermanAndArabicToo()
    {
        var en = PdfText("en");
        Assert.Contains("Acme Holdings GmbH", en);
        Assert.Contains("PRODDB01", en);
        Assert.Contains("CRMDB02", en);
        // The literal dollar sign comes before the N0-formatted total, which has group separators
        // and no decimals.
        Assert.Contains($"${ReportData.TotalExposure:N0}", en);
        Assert.Contains("Zusammenfassung", PdfText("de"));
        Assert.Contains("CRMDB02", PdfText("ar"));
    }

    [Fact]
    public void PdfReport_ShowsTheEngineWrittenOptionGapAndTheTrend_WithNoRawKeyLeft()
    {
        var de = PdfText("de");
        Assert.Contains("Partitioning $11,500 4 $46,000", de);   // option gap row: option, trigger, price, processors, exposure
        Assert.Contains("2025-03-02 2 1/2 $190,300 85.5%", de);  // trend row read from ComplianceTrend as it is
        Assert.DoesNotContain("Databases analyzed", de);          // the scope label, asked for under its English text
        Assert.Contains("1. Nutzung von 'Partitioning' mit dem DBA-Team prüfen", de); // a fix step with its value, translated
        // A token followed by a period is not matched.
        Assert.DoesNotMatch(new Regex(@"\b[a-z]+_[a-z_]+\b(?!\.)"), de); // a key with no string would print as itself
    }

    [Fact]
    public void ExcelReport_DatabaseSheetHoldsEachDatabaseWithExposure_AndCompliancePercent_SummaryAndDisclaimerNameTheCompany()
    {
        using var wb = Workbook();
        Assert.Equal("Acme Holdings GmbH", wb.Worksheet("Executive Summary").Cell(3, 2).GetString());
        Assert.Equal("Acme Holdings GmbH", wb.Worksheet("⚠️ Disclaimer").Cell(6, 1).GetString());
        // Skip(1) drops the header row. ToDictionary keys on the database name and throws if a
        // name appears twice. Column 10 holds compliance and column 11 holds exposure, both
        // compared as their formatted strings.
        var rows = wb.Worksheet("Database Compliance").RowsUsed().Skip(1)
            .ToDictionary(r => r.Cell(1).GetString(), r => (Exposure: r.Cell(11).GetFormattedString(), Compliance: r.Cell(10).GetFormattedString()));
        Assert.Equal(("$141,000", "50.0 %"), rows["PRODDB01"]);
        Assert.Equal(("$17,500", "85.5 %"), rows["CRMDB02"]);
    }

    [Fact]
    public void ExcelReport_TrendAndWhatIfPercentages_ShowAsHeld()
    {
        using var wb = Workbook();
        Assert.Equal("85.5 %", wb.Worksheet("Trend Data").Cell(3, 9).GetFormattedString());
        Assert.Equal(("67.8 %", "85.5 %"), (wb.Worksheet("What-If Scenarios").Cell(2, 6).GetFormattedString(), wb.Worksheet("What-If Scenarios").Cell(2, 7).GetFormattedString()));
    }
}
