// Stand-in for QuestPDF (a plain layout stand-in writing through PDFsharp), not the real library.
using QuestPDF.Infrastructure;

namespace QuestPDF.Helpers;

public sealed class PageSize(float width, float height)
{
    /// <summary>
    /// Width and Height are internal fields here, while QuestPDF's own PageSize exposes its Width
    /// and Height publicly to callers.
    /// </summary>
    internal readonly float Width = width, Height = height;
}

public static class PageSizes
{
    public static PageSize A4 => new(595.28f, 841.89f);
}

public static class PageSizeExtensions
{
    public static PageSize Landscape(this PageSize size) => new(Math.Max(size.Width, size.Height), Math.Min(size.Width, size.Height));
}

public static class Colors
{
    public static readonly Color White = "#FFFFFF";

    public static class Red
    {
        public static readonly Color Lighten5 = "#FFEBEE", Medium = "#F44336", Darken1 = "#E53935", Darken2 = "#D32F2F", Darken3 = "#C62828";
    }

    public static class Orange
    {
        public static readonly Color Lighten5 = "#FFF3E0", Lighten4 = "#FFE0B2", Lighten1 = "#FFA726", Medium = "#FF9800",
            Darken1 = "#FB8C00", Darken2 = "#F57C00", Darken3 = "#EF6C00", Darken4 = "#E65100";
    }

    public static class Green
    {
        public static readonly Color Medium = "#4CAF50", Darken1 = "#43A047", Darken2 = "#388E3C";
    }

    public static class Blue
    {
        public static readonly Color Medium = "#2196F3", Darken2 = "#1976D2";
    }

    public static class Grey
    {
        public static readonly Color Lighten1 = "#BDBDBD", Lighten2 = "#E0E0E0", Lighten3 = "#EEEEEE", Lighten4 = "#F5F5F5",
            Medium = "#9E9E9E", Darken1 = "#757575", Darken2 = "#616161", Darken3 = "#424242";
    }
}
