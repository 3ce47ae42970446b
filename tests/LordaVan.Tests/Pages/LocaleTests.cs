/*
 * Guards localization: rendering the menu in German must show German text instead of raw keys, and
 * every literal key passed to L.T anywhere in the dashboard sources must have an English text.
 */
using System.Text.RegularExpressions;
using LordaVan.Dashboard.Services;
using LordaVan.Dashboard.Shared;

namespace LordaVan.Tests.Pages;

public class LocaleTests : PageTestContext
{
    [Fact]
    public void German_NavMenuShowsGermanEntries()
    {
        Get<LocalizationService>().SetLanguage("de");
        var menu = Render<NavMenu>();
        Assert.Contains("Einstellungen", menu.Markup);
        // A raw key in the markup would mean the lookup fell through.
        Assert.DoesNotContain("nav.settings", menu.Markup);
    }

    [Fact]
    public void EveryKeyPassedToT_HasAnEnglishText()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "LordaVan.sln"))) dir = dir.Parent!;
        var src = Path.Combine(dir.FullName, "src", "LordaVan.Dashboard");
        // L.T("key") / L.T("key", args) and L.T(cond ? "a" : "b")
        var call = new Regex(@"L\.T\(""([\w.]+)""\s*[,)]|L\.T\([^()""]*(?:""[^""]*""[^()""]*)?\?\s*""([\w.]+)""\s*:\s*""([\w.]+)""\s*\)");
        var keys = Directory.EnumerateFiles(src, "*.*", SearchOption.AllDirectories)
            .Where(f => (f.EndsWith(".razor") || f.EndsWith(".cs")) && !f.Contains($"{Path.DirectorySeparatorChar}obj{Path.DirectorySeparatorChar}"))
            .SelectMany(f => call.Matches(File.ReadAllText(f)))
            .SelectMany(m => m.Groups.Values.Skip(1).Where(g => g.Success).Select(g => g.Value))
            .ToHashSet();
        // This lower bound stops the test passing trivially if the pattern matches nothing.
        Assert.True(keys.Count > 140, $"only {keys.Count} keys found");

        var en = new LocalizationService();
        // A new service starts in English; a key that comes back unchanged is treated as having no
        // text.
        Assert.Empty(keys.Where(k => en.T(k) == k).Order());
    }
}
