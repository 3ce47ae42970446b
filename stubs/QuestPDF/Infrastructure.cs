// Stand-in for QuestPDF (a plain layout stand-in writing through PDFsharp), not the real library.
namespace QuestPDF.Infrastructure;

public enum LicenseType { Community }

public readonly struct Color
{
    internal string Hex { get; }
    private Color(string hex) => Hex = hex;
    public static implicit operator Color(string hex) => new(hex);
    public static implicit operator string(Color color) => color.Hex;
}

public interface IContainer { }
public interface ITableCellContainer : IContainer { }
public interface IDocumentContainer { }
public interface IDocument { }

public sealed class TextStyle
{
    internal float Size = 12;
    internal string Color = "#000000";
    internal string Family = "Lato";
}
