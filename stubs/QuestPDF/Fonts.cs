// Stand-in for QuestPDF (a plain layout stand-in writing through PDFsharp), not the real library.
using System.Text;
using PdfSharp.Fonts;
using QuestPDF.Infrastructure;

namespace QuestPDF
{
    public static class Settings
    {
        /// <summary>
        /// Generation never checks License in this stub, while real QuestPDF throws when a document
        /// is generated without a license set.
        /// </summary>
        public static LicenseType? License { get; set; }
    }
}

namespace QuestPDF.Drawing
{
    public static class FontManager
    {
        // Registered faces are keyed "family|r" or "family|b", the family read from the font's name table.
        internal static readonly Dictionary<string, byte[]> Faces = new(StringComparer.OrdinalIgnoreCase);

        public static void RegisterFont(Stream stream)
        {
            using var ms = new MemoryStream();
            stream.CopyTo(ms);
            var data = ms.ToArray();
            var (family, sub) = (Name(data, 16) ?? Name(data, 1), Name(data, 17) ?? Name(data, 2) ?? "Regular");
            // Italic faces are dropped and each family keeps at most one regular and one bold face
            // here, whereas real QuestPDF registers every weight and style of a family.
            if (family is null || sub.Contains("Italic", StringComparison.OrdinalIgnoreCase)) return;
            var key = family + (sub.Contains("Bold", StringComparison.OrdinalIgnoreCase) ? "|b" : "|r");
            lock (Faces)
                if (sub is "Regular" or "Bold" || !Faces.ContainsKey(key)) Faces[key] = data;
        }

        private static int U16(byte[] d, int o) => d[o] << 8 | d[o + 1];
        private static int U32(byte[] d, int o) => U16(d, o) << 16 | U16(d, o + 2);

        private static int Table(byte[] d, string tag)
        {
            for (var i = 0; i < U16(d, 4); i++)
                if (Encoding.ASCII.GetString(d, 12 + 16 * i, 4) == tag) return U32(d, 12 + 16 * i + 8);
            return -1;
        }

        // One entry of the 'name' table (Windows UTF-16BE preferred, else Mac Roman).
        private static string? Name(byte[] d, int id)
        {
            try
            {
                var (tab, mac) = (Table(d, "name"), (string?)null);
                for (var j = 0; tab >= 0 && j < U16(d, tab + 2); j++)
                {
                    var (r, s) = (tab + 6 + 12 * j, tab + U16(d, tab + 4) + U16(d, tab + 6 + 12 * j + 10));
                    if (U16(d, r + 6) != id) continue;
                    if (U16(d, r) == 3) return Encoding.BigEndianUnicode.GetString(d, s, U16(d, r + 8));
                    if (U16(d, r) == 1) mac ??= Encoding.Latin1.GetString(d, s, U16(d, r + 8));
                }
                return mac;
            }
            catch (ArgumentException) { return null; }
            catch (IndexOutOfRangeException) { return null; }
        }

        // The code points a font maps to a glyph (cmap format 12, else format 4).
        internal static HashSet<int> CodePoints(byte[] d)
        {
            var set = new HashSet<int>();
            try
            {
                var (cmap, best) = (Table(d, "cmap"), -1);
                for (var i = 0; cmap >= 0 && i < U16(d, cmap + 2); i++)
                {
                    var sub = cmap + U32(d, cmap + 4 + 8 * i + 4);
                    if (U16(d, sub) == 12 || U16(d, sub) == 4 && best < 0) best = sub;
                }
                if (best >= 0 && U16(d, best) == 12)
                    for (var g = 0; g < U32(d, best + 12); g++)
                        for (int c = U32(d, best + 16 + 12 * g), e = U32(d, best + 20 + 12 * g); c <= e; c++) set.Add(c);
                else if (best >= 0)
                {
                    var segs = U16(d, best + 6);
                    var (ends, starts) = (best + 14, best + 16 + segs);
                    var (deltas, ranges) = (starts + segs, starts + 2 * segs);
                    for (var s = 0; s < segs; s += 2)
                        for (int c = U16(d, starts + s), e = U16(d, ends + s), ro = U16(d, ranges + s); c <= e && c < 0xFFFF; c++)
                        {
                            var glyph = ro == 0 ? c : U16(d, ranges + s + ro + 2 * (c - U16(d, starts + s)));
                            if (ro != 0 && glyph == 0 || (glyph + U16(d, deltas + s) & 0xFFFF) == 0) continue;
                            set.Add(c);
                        }
                }
            }
            catch (ArgumentException) { }
            catch (IndexOutOfRangeException) { }
            return set;
        }
    }

    // Serves registered faces by family name, else DejaVu Sans (Debian's fonts-dejavu-core) for any family;
    // the family "cjk fallback" is a CJK font if one is installed.
    internal sealed class FontResolver : IFontResolver
    {
        internal const string Fallback = "fallback", Cjk = "cjk fallback";
        private static readonly Dictionary<string, HashSet<int>> Covered = [];
        private static readonly string[][] Files =
        [
            ["/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", @"C:\Windows\Fonts\arial.ttf"],
            ["/usr/share/fonts/truetype/dejavu/DejaVuSans-Bold.ttf", @"C:\Windows\Fonts\arialbd.ttf"],
            ["/usr/share/fonts/truetype/droid/DroidSansFallbackFull.ttf", "/usr/share/fonts/opentype/ipafont-gothic/ipag.ttf",
                "/usr/share/fonts/truetype/vlgothic/VL-Gothic-Regular.ttf"],
        ];
        private static readonly FontResolver Instance = new();

        internal static void Install()
        {
            lock (Files)
                GlobalFontSettings.FontResolver ??= Instance;
        }

        // Families to try for a character, in order: the asked one, the registered ones, DejaVu Sans, a CJK font.
        internal static IEnumerable<string> Chain(string family)
        {
            lock (FontManager.Faces)
                return new[] { family }.Concat(FontManager.Faces.Keys.Select(k => k[..^2])).Append(Fallback)
                    .Concat(Files[2].Any(File.Exists) ? [Cjk] : []).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        internal static bool Covers(string family, bool bold, int codePoint)
        {
            var face = Instance.ResolveTypeface(family, bold, false).FaceName;
            lock (Covered)
            {
                if (!Covered.TryGetValue(face, out var set))
                    Covered[face] = set = FontManager.CodePoints(Instance.GetFont(face));
                return set.Contains(codePoint);
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            var key = familyName + (bold ? "|b" : "|r");
            lock (FontManager.Faces)
            {
                if (FontManager.Faces.ContainsKey(key)) return new(key);
                if (bold && FontManager.Faces.ContainsKey(familyName + "|r")) return new(familyName + "|r", true, false);
            }
            if (familyName == Cjk) return new(Cjk + "|r", bold, false);
            return new(Fallback + (bold ? "|b" : "|r"));
        }

        public byte[] GetFont(string faceName)
        {
            lock (FontManager.Faces)
                if (FontManager.Faces.TryGetValue(faceName, out var data)) return data;
            var path = Files[faceName.StartsWith(Cjk) ? 2 : faceName.EndsWith("|b") ? 1 : 0].FirstOrDefault(File.Exists)
                ?? throw new FileNotFoundException("No fallback font: install fonts-dejavu-core (DejaVuSans.ttf).");
            return File.ReadAllBytes(path);
        }
    }
}
