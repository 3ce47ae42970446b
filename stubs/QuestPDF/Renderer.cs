// Stand-in for QuestPDF (a plain layout stand-in writing through PDFsharp), not the real library.
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QuestPDF.Drawing;

namespace QuestPDF.Fluent;

// Lays the content tree out top to bottom: measures with _ops == null, draws by recording PDFsharp calls per page,
// breaks pages between column items, table rows and text lines; header and footer are laid on every page at the end.
internal sealed class Renderer(Document document)
{
    private sealed record Run(string Text, XFont Font, string Color, double X);
    private sealed class Line { internal readonly List<Run> Runs = []; internal double Height, Size, Width; }

    private static readonly Regex Tokens = new(@"\S+\s*|\s+"), SvgText = new("<text[^>]*>(.*?)</text>", RegexOptions.Singleline);
    private readonly XGraphics _measure = XGraphics.CreateMeasureContext(new XSize(4000, 4000), XGraphicsUnit.Point, XPageDirection.Downwards);
    private readonly Dictionary<(string, double, bool), XFont> _fonts = [];
    private readonly Dictionary<ImageDescriptor, XImage?> _images = [];
    private readonly Dictionary<string, List<string>> _chains = [];
    private readonly Dictionary<(string, bool, int), string> _picks = [];
    private readonly List<(PageDescriptor Page, List<Action<XGraphics>> Ops)> _pages = [];
    private List<Action<XGraphics>>? _ops; // null while measuring
    private PageDescriptor _page = null!;
    private double _y, _top, _bottom;
    private int _align, _pageNumber, _totalPages;

    public void Render(Stream stream)
    {
        FontResolver.Install();
        foreach (var page in document.Pages)
        {
            _page = page;
            var (m, w) = (page.PageMargin, page.PageSize.Width - 2 * page.PageMargin);
            _top = m + Measure(page.HeaderBox, w);
            _bottom = page.PageSize.Height - m - Measure(page.FooterBox, w);
            NewPage();
            Flow(page.ContentBox, m, w);
        }
        _totalPages = _pages.Count;
        using var pdf = new PdfDocument();
        foreach (var (page, ops) in _pages)
        {
            (_page, _ops) = (page, ops);
            _pageNumber++;
            var (m, w) = (page.PageMargin, page.PageSize.Width - 2 * page.PageMargin);
            Lay(page.HeaderBox, m, m, w);
            Lay(page.FooterBox, m, page.PageSize.Height - m - Measure(page.FooterBox, w), w);
            var pdfPage = pdf.AddPage();
            pdfPage.Width = XUnit.FromPoint(page.PageSize.Width);
            pdfPage.Height = XUnit.FromPoint(page.PageSize.Height);
            using var gfx = XGraphics.FromPdfPage(pdfPage);
            foreach (var op in ops) op(gfx);
        }
        pdf.Save(stream, false);
    }

    private void NewPage()
    {
        _pages.Add((_page, _ops = []));
        _y = _top;
    }

    private void Emit(Action<XGraphics> op) => _ops?.Add(op);

    private double Dry(Func<double> layout)
    {
        var ops = _ops;
        _ops = null;
        try { return layout(); }
        finally { _ops = ops; }
    }

    private double Measure(Box box, double w) => Dry(() => Lay(box, 0, 0, w));

    private double Offset(double slack) => (_align == 0 && _page.Rtl ? 2 : _align) switch { 1 => slack / 2, 2 => slack, _ => 0 };

    // Places a box at (x, y) in width w and returns its height; fill is the height its parent row gives it (backgrounds).
    private double Lay(Box box, double x, double y, double w, double fill = 0)
    {
        w = Math.Max(w, 1);
        switch (box.Child)
        {
            case Deco { K: 'p' } d:
                return d.A + d.C + Lay(d.Inner, x + d.D, y + d.A, w - d.B - d.D, fill - d.A - d.C);
            case Deco { K: 'f' or 's' } d when _ops != null:
            {
                var h = Measure(d.Inner, w);
                var (hh, color) = (Math.Max(h, fill), ColorOf(d.Color));
                if (d.K == 'f') Emit(g => g.DrawRectangle(new XSolidBrush(color), x, y, w, hh));
                Lay(d.Inner, x, y, w, fill);
                var pen = new XPen(color, d.A);
                if (d.K == 's' && d.B == 3) Emit(g => g.DrawRectangle(pen, x, y, w, hh));
                if (d.K == 's' && d.B == 1) Emit(g => g.DrawLine(pen, x, y, x + w, y));
                if (d.K == 's' && d.B == 2) Emit(g => g.DrawLine(pen, x, y + hh, x + w, y + hh));
                return h;
            }
            case Deco { K: 'a' } d:
            {
                var old = _align;
                if (d.A >= 0) _align = (int)d.A;
                try { return Lay(d.Inner, x, y, w, fill); }
                finally { _align = old; }
            }
            case Deco { K: 'w' } d:
                return Lay(d.Inner, x + Offset(w - Math.Min(d.A, w)), y, Math.Min(d.A, w), fill);
            case Deco { K: 'h' } d:
                Lay(d.Inner, x, y, w, d.A);
                return d.A;
            case Deco d:
                return Lay(d.Inner, x, y, w, fill);
            case ColumnDescriptor c:
            {
                var y0 = y;
                for (var i = 0; i < c.Items.Count; i++) y += (i > 0 ? c.Gap : 0) + Lay(c.Items[i], x, y + (i > 0 ? c.Gap : 0), w);
                return y - y0;
            }
            case RowDescriptor r:
                return LayRow(r.Items.Select(i => i.Box).ToList(), Widths(r.Items.Select(i => (i.Fixed, i.Relative)), w), x, y, w);
            case TableDescriptor t:
            {
                var (ws, y0) = (Widths(t.Columns.Columns, w), y);
                foreach (var row in t.Head.Cells.Chunk(ws.Length).Concat(t.Body.Cells.Chunk(ws.Length))) y += LayRow(row, ws, x, y, w);
                return y - y0;
            }
            case TextDescriptor t:
            {
                var y0 = y;
                foreach (var line in Break(t, w)) y += DrawLine(line, x, y, w);
                return y - y0;
            }
            case ImageDescriptor i:
                return LayImage(i, x, y, w);
            case SvgImageDescriptor s:
                return LaySvg(s, x, y, w, fill);
            default:
                return 0;
        }
    }

    private double LayRow(IList<Box> boxes, double[] ws, double x, double y, double w)
    {
        var h = boxes.Select((b, i) => Measure(b, ws[i])).DefaultIfEmpty(0).Max();
        double cx = 0;
        for (var i = 0; _ops != null && i < boxes.Count; cx += ws[i++])
            Lay(boxes[i], _page.Rtl ? x + w - cx - ws[i] : x + cx, y, ws[i], h);
        return h;
    }

    private static double[] Widths(IEnumerable<(float? Fixed, float Relative)> items, double w)
    {
        var list = items.ToList();
        if (list.Count == 0) return [w];
        var free = Math.Max(0, w - list.Sum(i => i.Fixed ?? 0));
        var relative = list.Sum(i => i.Fixed == null ? i.Relative : 0);
        return list.Select(i => i.Fixed ?? (relative > 0 ? free * i.Relative / relative : 0)).ToArray();
    }

    // Flows a box from _y on, starting new pages where it does not fit.
    private void Flow(Box box, double x, double w)
    {
        var h = Measure(box, w);
        if (_y + h <= _bottom + 0.01)
        {
            Lay(box, x, _y, w);
            _y += h;
            return;
        }
        var pageEmpty = _y <= _top + 0.01;
        switch (box.Child)
        {
            case Deco { K: 'e' } when !pageEmpty && h <= _bottom - _top:
                NewPage();
                Flow(box, x, w);
                break;
            case Deco { K: 'p' } d:
                _y += d.A;
                Flow(d.Inner, x + d.D, w - d.B - d.D);
                _y += d.C;
                break;
            case Deco { K: 'w' } d:
                Flow(d.Inner, x + Offset(w - Math.Min(d.A, w)), Math.Min(d.A, w));
                break;
            case Deco { K: not 'h' } d:
                var old = _align;
                if (d.K == 'a' && d.A >= 0) _align = (int)d.A;
                Flow(d.Inner, x, w);
                _align = old;
                break;
            case ColumnDescriptor c:
                for (var i = 0; i < c.Items.Count; i++)
                {
                    if (i > 0) _y += c.Gap;
                    Flow(c.Items[i], x, w);
                }
                break;
            case TableDescriptor t:
                FlowTable(t, x, w);
                break;
            case TextDescriptor t:
                foreach (var line in Break(t, w))
                {
                    if (_y + line.Height > _bottom && _y > _top + 0.01) NewPage();
                    _y += DrawLine(line, x, _y, w);
                }
                break;
            case RowDescriptor r when pageEmpty: // taller than a page: its items one below the other
                foreach (var item in r.Items) Flow(item.Box, x, w);
                break;
            default:
                if (!pageEmpty)
                {
                    NewPage();
                    Flow(box, x, w);
                    break;
                }
                Lay(box, x, _y, w);
                _y += h;
                break;
        }
    }

    // Table rows are its cells taken column-count at a time; the header is repeated on each new page.
    private void FlowTable(TableDescriptor t, double x, double w)
    {
        var ws = Widths(t.Columns.Columns, w);
        var (head, rows) = (t.Head.Cells.Chunk(ws.Length).ToList(), t.Body.Cells.Chunk(ws.Length).ToList());
        var headHeight = head.Sum(r => Dry(() => LayRow(r, ws, x, 0, w)));
        void Header() { foreach (var r in head) _y += LayRow(r, ws, x, _y, w); }
        if (_y + headHeight + rows.Take(1).Sum(r => Dry(() => LayRow(r, ws, x, 0, w))) > _bottom && _y > _top + 0.01) NewPage();
        Header();
        foreach (var row in rows)
        {
            var h = Dry(() => LayRow(row, ws, x, 0, w));
            if (_y + h > _bottom && _y > _top + headHeight + 0.01)
            {
                NewPage();
                Header();
            }
            if (_y + h <= _bottom + 0.01) _y += LayRow(row, ws, x, _y, w);
            else foreach (var cell in row) Flow(cell, x, w);
        }
    }

    private XFont Font(string family, double size, bool bold)
    {
        if (!_fonts.TryGetValue((family, size, bold), out var font))
            _fonts[(family, size, bold)] = font = new XFont(family, size, bold ? XFontStyleEx.Bold : XFontStyleEx.Regular,
                new XPdfFontOptions(PdfFontEncoding.Unicode));
        return font;
    }

    // Cuts text where the font changes: each character takes the first family of the chain that has a glyph for it.
    private IEnumerable<(string Text, XFont Font)> Segments(string text, string family, double size, bool bold)
    {
        if (!_chains.TryGetValue(family, out var chain)) _chains[family] = chain = FontResolver.Chain(family).ToList();
        var (current, start) = ((string?)null, 0);
        for (var i = 0; i < text.Length; i += char.IsSurrogatePair(text, i) ? 2 : 1)
        {
            var cp = char.IsSurrogatePair(text, i) ? char.ConvertToUtf32(text[i], text[i + 1]) : text[i];
            if (!_picks.TryGetValue((family, bold, cp), out var pick))
                _picks[(family, bold, cp)] = pick = chain.FirstOrDefault(f => FontResolver.Covers(f, bold, cp)) ?? family;
            if (current != null && (pick == current || char.IsWhiteSpace(text[i]))) continue;
            if (current != null) yield return (text[start..i], Font(current, size, bold));
            (current, start) = (pick, i);
        }
        if (current != null) yield return (text[start..], Font(current, size, bold));
    }

    private double Width(string text, XFont font) => _measure.MeasureString(text, font).Width;

    // Breaks the spans into lines of width w at word boundaries (words wider than a line are cut).
    private List<Line> Break(TextDescriptor t, double w)
    {
        var style = _page.Style;
        var lines = new List<Line>();
        var line = new Line();
        foreach (var span in t.Spans)
        {
            var (size, color) = (span.Size ?? style.Size, span.Color ?? style.Color);
            var height = size * (span.LineHeightFactor ?? 1.2);
            var text = span.Kind switch
            {
                1 => _pageNumber.ToString(CultureInfo.InvariantCulture),
                2 => _totalPages.ToString(CultureInfo.InvariantCulture),
                _ => span.Text.Replace("\r", ""),
            };
            (line.Size, line.Height) = (Math.Max(line.Size, size), Math.Max(line.Height, height));
            var parts = text.Split('\n');
            for (var p = 0; p < parts.Length; p++)
            {
                if (p > 0)
                {
                    lines.Add(line);
                    line = new Line { Size = size, Height = height };
                }
                foreach (var (segment, font) in Segments(parts[p], style.Family, size, span.IsBold))
                foreach (Match token in Tokens.Matches(segment))
                {
                    for (var piece = token.Value; piece.Length > 0;)
                    {
                        var pw = Width(piece, font);
                        if (line.Width + pw > w && line.Runs.Count > 0)
                        {
                            if (piece.Trim().Length == 0) break;
                            lines.Add(line);
                            line = new Line { Size = size, Height = height };
                            continue;
                        }
                        var take = piece.Length;
                        if (pw > w)
                        {
                            take = 1;
                            while (take < piece.Length && Width(piece[..(take + 1)], font) <= w) take++;
                            if (take < piece.Length && char.IsHighSurrogate(piece[take - 1])) take++;
                            pw = Width(piece[..take], font);
                        }
                        if (line.Runs.Count > 0 && line.Runs[^1] is var last && last.Font == font && last.Color == color)
                            line.Runs[^1] = last with { Text = last.Text + piece[..take] };
                        else line.Runs.Add(new Run(piece[..take], font, color, line.Width));
                        line.Width += pw;
                        piece = piece[take..];
                    }
                }
            }
        }
        lines.Add(line);
        return lines.Where(l => l.Runs.Count > 0 || l == lines[0]).ToList();
    }

    private double DrawLine(Line line, double x, double y, double w)
    {
        var (x0, baseline) = (x + Offset(w - line.Width), y + line.Height / 2 + line.Size * 0.35);
        // Each run is drawn as one PDFsharp string in the order its characters are stored, without
        // the text shaping and right-to-left reordering real QuestPDF applies.
        foreach (var run in line.Runs.Where(r => r.Text.Trim().Length > 0))
            Emit(g => g.DrawString(run.Text, run.Font, new XSolidBrush(ColorOf(run.Color)), x0 + run.X, baseline));
        return line.Height;
    }

    // An image as wide as its box (PDFsharp decodes it), or a grey box when the bytes are no image PDFsharp reads.
    private double LayImage(ImageDescriptor i, double x, double y, double w)
    {
        if (!_images.TryGetValue(i, out var image))
        {
            // Bytes PDFsharp cannot read are kept as null and later drawn as a grey placeholder
            // box instead of failing, whereas real QuestPDF rejects image data it cannot decode.
            try { image = XImage.FromStream(new MemoryStream(i.Bytes)); _ = image.PointWidth; }
            catch (Exception) { image = null; }
            _images[i] = image;
        }
        var h = image is { PointWidth: > 0 } ? w * image.PointHeight / image.PointWidth : Math.Min(w * 0.3, 40);
        Emit(g =>
        {
            try { if (image != null) { g.DrawImage(image, x, y, w, h); return; } }
            catch (Exception) { }
            g.DrawRectangle(new XPen(XColors.LightGray, 0.5), XBrushes.WhiteSmoke, x, y, w, h);
        });
        return h;
    }

    // An SVG is not drawn; only its <text> contents are written, centred in its box.
    private double LaySvg(SvgImageDescriptor s, double x, double y, double w, double fill)
    {
        var texts = SvgText.Matches(s.Svg).Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToList();
        if (texts.Count == 0) return 0;
        var box = new Box();
        box.AlignCenter().Text(string.Join("\n", texts));
        var h = Measure(box, w);
        return Lay(box, x, y + Math.Max(0, (fill - h) / 2), w);
    }

    private static XColor ColorOf(string hex) =>
        uint.TryParse(hex.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v)
            ? XColor.FromArgb(hex.TrimStart('#').Length <= 6 ? 0xFF000000 | v : v) : XColors.Black;
}
