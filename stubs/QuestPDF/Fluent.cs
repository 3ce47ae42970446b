// Stand-in for QuestPDF (a plain layout stand-in writing through PDFsharp), not the real library.
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

// Content tree: a Box holds one child (a Deco, a descriptor below, or nothing).
internal sealed class Box : ITableCellContainer
{
    internal object? Child;
    internal Deco? Owner;
}

// Decoration wrapping one inner Box. K: p=padding(A top,B right,C bottom,D left) f=background s=border(A width,B sides 1 top 2 bottom 3 all)
// a=align(A 0 left,1 center,2 right,-1 vertical only) w=width(A) h=height(A) e=show entire.
internal sealed class Deco(char k, float a = 0, float b = 0, float c = 0, float d = 0)
{
    internal readonly char K = k;
    internal readonly float A = a, B = b, C = c, D = d;
    internal readonly Box Inner = new();
    internal string Color = "#000000";
}

public sealed class Document : IDocument, IDocumentContainer
{
    internal readonly List<PageDescriptor> Pages = [];

    public static Document Create(Action<IDocumentContainer> handler)
    {
        var document = new Document();
        handler(document);
        return document;
    }
}

public static class PageExtensions
{
    public static IDocumentContainer Page(this IDocumentContainer container, Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        ((Document)container).Pages.Add(page);
        return container;
    }
}

public static class GenerateExtensions
{
    public static void GeneratePdf(this IDocument document, Stream stream) => new Renderer((Document)document).Render(stream);
}

public sealed class PageDescriptor
{
    internal PageSize PageSize = PageSizes.A4;
    internal float PageMargin;
    internal readonly TextStyle Style = new();
    internal bool Rtl;
    internal readonly Box HeaderBox = new(), ContentBox = new(), FooterBox = new();

    public void Size(PageSize pageSize) => PageSize = pageSize;
    public void Margin(float value) => PageMargin = value;
    /// <summary>
    /// The handler's return value is discarded, so a default style takes effect only through the
    /// in-place changes the TextStyle extension methods below make. Real QuestPDF uses the style
    /// the handler returns.
    /// </summary>
    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => handler(Style);
    public void ContentFromRightToLeft() => Rtl = true;
    public IContainer Header() => HeaderBox;
    public IContainer Content() => ContentBox;
    public IContainer Footer() => FooterBox;
}

public sealed class ColumnDescriptor
{
    internal readonly List<Box> Items = [];
    internal float Gap;

    public void Spacing(float value) => Gap = value;

    public IContainer Item()
    {
        var box = new Box();
        Items.Add(box);
        return box;
    }
}

public sealed class RowDescriptor
{
    internal readonly List<(Box Box, float? Fixed, float Relative)> Items = [];

    public IContainer RelativeItem(float size = 1) => Add(null, size);
    public IContainer ConstantItem(float size) => Add(size, 0);

    private Box Add(float? fixedSize, float relative)
    {
        var box = new Box();
        Items.Add((box, fixedSize, relative));
        return box;
    }
}

public sealed class TableColumnsDefinitionDescriptor
{
    internal readonly List<(float? Fixed, float Relative)> Columns = [];

    public void RelativeColumn(float size = 1) => Columns.Add((null, size));
    public void ConstantColumn(float size) => Columns.Add((size, 0));
}

public sealed class TableCellDescriptor
{
    internal readonly List<Box> Cells = [];

    public ITableCellContainer Cell()
    {
        var box = new Box();
        Cells.Add(box);
        return box;
    }
}

public sealed class TableDescriptor
{
    internal readonly TableColumnsDefinitionDescriptor Columns = new();
    internal readonly TableCellDescriptor Head = new(), Body = new();

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(Columns);
    public void Header(Action<TableCellDescriptor> handler) => handler(Head);
    public ITableCellContainer Cell() => Body.Cell();
}

public class TextSpanDescriptor
{
    internal string Text = "";
    internal int Kind; // 0 text, 1 current page number, 2 total pages
    internal float? Size, LineHeightFactor;
    internal bool IsBold;
    internal string? Color;
}

public sealed class TextBlockDescriptor : TextSpanDescriptor { }
public sealed class TextPageNumberDescriptor : TextSpanDescriptor { }

public static class TextSpanDescriptorExtensions
{
    public static T FontSize<T>(this T descriptor, float value) where T : TextSpanDescriptor { descriptor.Size = value; return descriptor; }
    public static T Bold<T>(this T descriptor) where T : TextSpanDescriptor { descriptor.IsBold = true; return descriptor; }
    public static T FontColor<T>(this T descriptor, Color color) where T : TextSpanDescriptor { descriptor.Color = color; return descriptor; }
    public static T LineHeight<T>(this T descriptor, float? factor) where T : TextSpanDescriptor { descriptor.LineHeightFactor = factor; return descriptor; }
}

public sealed class TextDescriptor
{
    internal readonly List<TextSpanDescriptor> Spans = [];

    public TextSpanDescriptor Span(string? text) => Add(new TextSpanDescriptor { Text = text ?? "" });
    public TextPageNumberDescriptor CurrentPageNumber() => Add(new TextPageNumberDescriptor { Kind = 1 });
    public TextPageNumberDescriptor TotalPages() => Add(new TextPageNumberDescriptor { Kind = 2 });

    internal T Add<T>(T span) where T : TextSpanDescriptor
    {
        Spans.Add(span);
        return span;
    }
}

public sealed class ImageDescriptor
{
    internal byte[] Bytes = [];

    /// <summary>
    /// FitWidth changes nothing in this stub, since every image is already scaled to its box width,
    /// as FitWidth does in real QuestPDF.
    /// </summary>
    public ImageDescriptor FitWidth() => this;
}

public sealed class SvgImageDescriptor
{
    internal string Svg = "";
}

public static class TextStyleExtensions
{
    /// <summary>
    /// These change the style in place and return the same object, unlike real QuestPDF, where each
    /// returns a new style and leaves the original unchanged.
    /// </summary>
    public static TextStyle FontSize(this TextStyle style, float value) { style.Size = value; return style; }
    public static TextStyle FontColor(this TextStyle style, Color color) { style.Color = color; return style; }
    public static TextStyle FontFamily(this TextStyle style, string value) { style.Family = value; return style; }
}

public static class ElementExtensions
{
    internal static T Set<T>(this IContainer container, T child) where T : class
    {
        ((Box)container).Child = child;
        return child;
    }

    internal static IContainer Wrap(this IContainer container, Deco deco)
    {
        container.Set(deco).Inner.Owner = deco;
        return deco.Inner;
    }

    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);
    public static IContainer ShowEntire(this IContainer container) => container.Wrap(new('e'));
    public static IContainer Background(this IContainer container, Color color) => container.Wrap(new('f') { Color = color });
    public static IContainer Width(this IContainer container, float value) => container.Wrap(new('w', value));
    public static IContainer Height(this IContainer container, float value) => container.Wrap(new('h', value));
}

public static class PaddingExtensions
{
    public static IContainer Padding(this IContainer container, float value) => container.Wrap(new('p', value, value, value, value));
    public static IContainer PaddingTop(this IContainer container, float value) => container.Wrap(new('p', value));
    public static IContainer PaddingBottom(this IContainer container, float value) => container.Wrap(new('p', c: value));
}

public static class BorderExtensions
{
    public static IContainer Border(this IContainer container, float value) => container.Wrap(new('s', value, 3));
    public static IContainer BorderTop(this IContainer container, float value) => container.Wrap(new('s', value, 1));
    public static IContainer BorderBottom(this IContainer container, float value) => container.Wrap(new('s', value, 2));

    public static IContainer BorderColor(this IContainer container, Color color)
    {
        if (((Box)container).Owner is { K: 's' } border) border.Color = color;
        return container;
    }
}

public static class AlignmentExtensions
{
    public static IContainer AlignCenter(this IContainer container) => container.Wrap(new('a', 1));
    public static IContainer AlignRight(this IContainer container) => container.Wrap(new('a', 2));
    /// <summary>
    /// AlignMiddle here only keeps the current horizontal alignment (A is -1) and centres nothing
    /// vertically, unlike real QuestPDF, which centres the content vertically in its space.
    /// </summary>
    public static IContainer AlignMiddle(this IContainer container) => container.Wrap(new('a', -1));
}

public static class ColumnExtensions
{
    public static void Column(this IContainer container, Action<ColumnDescriptor> handler) => handler(container.Set(new ColumnDescriptor()));
}

public static class RowExtensions
{
    public static void Row(this IContainer container, Action<RowDescriptor> handler) => handler(container.Set(new RowDescriptor()));
}

public static class TableExtensions
{
    public static void Table(this IContainer container, Action<TableDescriptor> handler) => handler(container.Set(new TableDescriptor()));
}

public static class TextExtensions
{
    public static TextBlockDescriptor Text(this IContainer container, string? text) =>
        container.Set(new TextDescriptor()).Add(new TextBlockDescriptor { Text = text ?? "" });

    public static void Text(this IContainer container, Action<TextDescriptor> handler) => handler(container.Set(new TextDescriptor()));
}

public static class ImageExtensions
{
    public static ImageDescriptor Image(this IContainer container, byte[] imageData) => container.Set(new ImageDescriptor { Bytes = imageData });
}

public static class SvgExtensions
{
    public static SvgImageDescriptor Svg(this IContainer container, string svg) => container.Set(new SvgImageDescriptor { Svg = svg });
}
