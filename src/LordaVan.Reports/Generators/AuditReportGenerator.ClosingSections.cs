/*
 * Builds the closing parts of a PDF audit report with QuestPDF: a disclaimer card, an exposure
 * breakdown that pairs an SVG donut chart with a legend, and a signature block of report details
 * beside a logo panel. Each method appends items to the column it is handed, so the sections
 * appear in the order the caller invokes them. Amounts, counts and the logo come from instance
 * fields of the partial class, and visible labels are fetched through T by key.
 */
using LordaVan.Core.Entities;
using LordaVan.Core.Interfaces;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using QuestPDF.Helpers;

namespace LordaVan.Reports.Generators;

public sealed partial class AuditReportGenerator
{
    private void ComposeDisclaimerSection(ColumnDescriptor col)
    {
        col.Item().PaddingTop(6)
            .Text(T("disclaimer_title")).FontSize(12).Bold().FontColor(Colors.Blue.Darken2);

        // Single card containing all disclaimer lines — one surface, clean hierarchy.
        col.Item()
            .PaddingTop(2).Background(Colors.Grey.Lighten4)
            .Padding(6).Border(1).BorderColor(Colors.Grey.Lighten2)
            .Column(c =>
            {
                // Both paragraphs share one small size, colour and line height, and the contact
                // line below is set apart only by extra top padding and bold blue text.
                c.Spacing(2);
                c.Item().Text(T("disclaimer_p1")).FontSize(6.5f).FontColor(Colors.Grey.Darken2).LineHeight(1.15f);
                c.Item().Text(T("disclaimer_p2")).FontSize(6.5f).FontColor(Colors.Grey.Darken2).LineHeight(1.15f);
                c.Item().PaddingTop(3).Text("For questions about this report, contact: Jalrador Tech — fahemtech.example")
                    .FontSize(6.5f).Bold().FontColor(Colors.Blue.Medium);
            });
    }

    private void ComposeExposureBreakdown(ColumnDescriptor col)
    {
        col.Item().PaddingTop(8)
            .Text(T("exposure_breakdown")).FontSize(12).Bold().FontColor(Colors.Blue.Darken2);

        // Each tuple holds a label, an amount and a hex colour. The same colour paints the chart
        // slice, the legend swatch and the legend amount, so each colour must stay paired with its
        // amount. The options label appends the option count only when it is positive.
        var segments = new[]
        {
            (T("db_license") + " (EE)", _dbExposure, "#E24B4A"),
            (T("options_packs") + (_optionCount > 0 ? $" ({_optionCount})" : ""), _optionExposure, "#F59E0B"),
            (T("middleware_label"), _middlewareExposure, "#3B82F6"),
            (T("java_label"), _javaExposure, "#7C3AED"),
        };

        var total = segments.Sum(s => s.Item2);
        // Guards the slice division below against a zero total. With no positive segment every
        // slice is skipped, leaving an empty ring while the centre label still shows.
        if (total <= 0) total = 1;
        // The centre label uses _totalExposure, not the segment sum. For example, 3,400,000 gives
        // "$3.4M" and 750,000 gives "$750K".
        var exposureStr = _totalExposure >= 1_000_000 ? $"${_totalExposure / 1_000_000:N1}M" : $"${_totalExposure / 1_000:N0}K";
        const string svgSubtitle = "Total Exposure";

        col.Item().PaddingTop(6).Row(chartRow =>
        {
            // Donut chart
            var sb = new System.Text.StringBuilder();
            sb.Append("<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 150 150\">");
            // A start angle of -90 degrees puts the first slice at twelve o'clock, because SVG's y
            // axis points down. Slices then run clockwise.
            float cx = 75, cy = 75, outerR = 65, innerR = 36, startAngle = -90;
            foreach (var (_, value, color) in segments)
            {
                if (value <= 0) continue;
                // Example: amounts of 60,000, 30,000, 10,000 and 0 give a total of 100,000. That
                // yields sweeps of 216, 108 and 36 degrees, spanning -90 to 126, 126 to 234 and
                // 234 to 270, and the zero segment is skipped above.
                float sweep = (float)(value / total) * 360f;
                // A 360-degree arc starts and ends at the same point, which SVG draws as nothing.
                // A segment holding the whole total is therefore drawn just short of a full
                // circle.
                if (sweep >= 360f) sweep = 359.99f;
                float endAngle = startAngle + sweep;
                // Arcs over 180 degrees need the SVG large-arc flag, so the 216-degree slice in
                // the example sets it.
                int largeArc = sweep > 180 ? 1 : 0;
                double sr = startAngle * Math.PI / 180, er = endAngle * Math.PI / 180;
                float ox1 = cx + outerR * (float)Math.Cos(sr), oy1 = cy + outerR * (float)Math.Sin(sr);
                float ox2 = cx + outerR * (float)Math.Cos(er), oy2 = cy + outerR * (float)Math.Sin(er);
                float ix2 = cx + innerR * (float)Math.Cos(er), iy2 = cy + innerR * (float)Math.Sin(er);
                float ix1 = cx + innerR * (float)Math.Cos(sr), iy1 = cy + innerR * (float)Math.Sin(sr);
                // Each slice is a closed ring sector: an outer arc clockwise (sweep flag 1), a
                // straight line inward, then an inner arc back counterclockwise (sweep flag 0).
                sb.Append($"<path d=\"M {F(ox1)} {F(oy1)} A {F(outerR)} {F(outerR)} 0 {largeArc} 1 {F(ox2)} {F(oy2)} L {F(ix2)} {F(iy2)} A {F(innerR)} {F(innerR)} 0 {largeArc} 0 {F(ix1)} {F(iy1)} Z\" fill=\"{color}\"/>");
                startAngle = endAngle;
            }
            sb.Append($"<text x=\"75\" y=\"73\" text-anchor=\"middle\" font-size=\"18\" font-weight=\"bold\" fill=\"#1F2937\">{exposureStr}</text>");
            sb.Append($"<text x=\"75\" y=\"88\" text-anchor=\"middle\" font-size=\"9\" fill=\"#6B7280\">{svgSubtitle}</text>");
            sb.Append("</svg>");
            // The 150-unit viewBox is scaled into a 140-point square, followed by a 16-point gap
            // before the legend.
            chartRow.ConstantItem(140).Height(140).Svg(sb.ToString());
            chartRow.ConstantItem(16);

            // Legend
            chartRow.RelativeItem().Column(legend =>
            {
                legend.Spacing(6);
                // Unlike the chart, the legend lists every segment, including those with a zero
                // amount.
                foreach (var seg in segments)
                {
                    legend.Item().Background(Colors.Grey.Lighten4).Padding(6).Row(r =>
                    {
                        r.ConstantItem(10).PaddingTop(1).Height(10).Background(seg.Item3);
                        r.ConstantItem(8);
                        r.RelativeItem().Text(seg.Item1).FontSize(8).FontColor(Colors.Grey.Darken3);
                        r.ConstantItem(80).AlignRight().Text($"${seg.Item2:N0}").FontSize(9).Bold().FontColor(seg.Item3);
                    });
                }
            });
        });
    }

    private void ComposeSignatureBlock(ColumnDescriptor col, IReadOnlyList<ScanSnapshot>? scanHistory)
    {
        // Takes the hash of the newest snapshot by CreatedAt. A null or empty history, or a null
        // hash, shows an em dash instead.
        var scanHash = scanHistory?.OrderByDescending(s => s.CreatedAt).FirstOrDefault()?.SnapshotHash ?? "—";
        // Prefixing a left-to-right mark keeps the hash reading left to right when the surrounding
        // text runs right to left.
        if (scanHash != "—") scanHash = "\u200E" + scanHash;

        col.Item().PaddingTop(10).Row(row =>
        {
            row.RelativeItem().Border(1).BorderColor(Colors.Grey.Lighten2).Padding(8).Column(c =>
            {
                c.Item().Text(T("report_details")).FontSize(8).Bold().FontColor(Colors.Grey.Darken2);
                c.Item().PaddingTop(4).Row(r => { r.ConstantItem(100).Text(T("report_id")).FontSize(7).FontColor(Colors.Grey.Medium); r.RelativeItem().Text(scanHash).FontSize(7).FontColor(Colors.Grey.Darken2); });
                // Stamped with the current UTC time at composition, not the time of the scan.
                c.Item().Row(r => { r.ConstantItem(100).Text(T("generated_label")).FontSize(7).FontColor(Colors.Grey.Medium); r.RelativeItem().Text(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm UTC")).FontSize(7).FontColor(Colors.Grey.Darken2); });
                c.Item().Row(r => { r.ConstantItem(100).Text(T("tool_label")).FontSize(7).FontColor(Colors.Grey.Medium); r.RelativeItem().Text("LordaVan Desktop v2.5").FontSize(7).FontColor(Colors.Grey.Darken2); });
                c.Item().Row(r => { r.ConstantItem(100).Text(T("db_analyzed")).FontSize(7).FontColor(Colors.Grey.Medium); r.RelativeItem().Text($"{_dbCount}").FontSize(7).FontColor(Colors.Grey.Darken2); });
            });
            row.ConstantItem(12);
            row.RelativeItem().Border(1).BorderColor(Colors.Grey.Lighten2).Padding(8).AlignCenter().AlignMiddle().Column(c =>
            {
                // Without logo bytes, a bold text wordmark is drawn in the logo's place.
                if (_logoBytes is not null) c.Item().AlignCenter().Width(60).Image(_logoBytes);
                else c.Item().AlignCenter().Text("LordaVan").FontSize(14).Bold().FontColor(Colors.Blue.Darken2);
                c.Item().PaddingTop(2).AlignCenter().Text("Automated Oracle License Compliance").FontSize(7).FontColor(Colors.Grey.Medium);
                c.Item().PaddingTop(2).AlignCenter().Text("fahemtech.example").FontSize(7).Bold().FontColor(Colors.Blue.Medium);
            });
        });
    }
}
