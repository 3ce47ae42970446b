/*
 * Holds the UI translation tables keyed by language code and resolves text keys for the current
 * language. LoadTranslations fills the tables once per instance. For each language it tries an
 * embedded resource first, then several file locations, and it falls back to a small built-in
 * English set when nothing loads. T looks a key up in the current language, then English, then
 * returns the key itself, and triggers loading on first use. SetLanguage switches language and
 * raises OnLanguageChanged.
 */
using System.Text.Json;

namespace LordaVan.Dashboard.Services;

/// <summary>
/// Localization service for LordaVan Dashboard
/// Supports: English, Arabic, German, French, Japanese
/// </summary>
public sealed class LocalizationService
{
    private string _currentLanguage = "en";
    /// <summary>
    /// Makes loading run once; it is set even when only the built-in defaults ended up loaded.
    /// </summary>
    private bool _loaded = false;

    private Dictionary<string, Dictionary<string, string>> _translations = new();

    /// <summary>
    /// The keys are the accepted language codes: SetLanguage rejects any other code, and
    /// LoadTranslations tries exactly these. The values are display labels.
    /// </summary>
    public static readonly Dictionary<string, string> SupportedLanguages = new()
    {
        { "en", "\U0001F1EC\U0001F1E7 English" },
        { "ar", "\U0001F1F8\U0001F1E6 العربية" },
        { "de", "\U0001F1E9\U0001F1EA Deutsch" },
        { "fr", "\U0001F1EB\U0001F1F7 Français" },
        { "ja", "\U0001F1EF\U0001F1F5 日本語" }
    };

    public event Action? OnLanguageChanged;

    public string CurrentLanguage => _currentLanguage;
    /// <summary>
    /// Only Arabic switches the layout to right-to-left.
    /// </summary>
    public bool IsRtl => _currentLanguage == "ar";
    public string Direction => IsRtl ? "rtl" : "ltr";

    /// <summary>
    /// Load all translation files.
    /// Tries embedded resources first, then falls back to file system.
    /// </summary>
    public void LoadTranslations(string? basePath = null)
    {
        if (_loaded) return;

        var assembly = typeof(LocalizationService).Assembly;
        var resources = assembly.GetManifestResourceNames();

        foreach (var lang in SupportedLanguages.Keys)
        {
            // 1) Try embedded resource
            var resourceName = resources.FirstOrDefault(n =>
                n.EndsWith($".{lang}.json", StringComparison.OrdinalIgnoreCase)
                && n.Contains("locales", StringComparison.OrdinalIgnoreCase));

            if (resourceName is not null)
            {
                try
                {
                    using var stream = assembly.GetManifestResourceStream(resourceName);
                    if (stream is not null)
                    {
                        var dict = JsonSerializer.Deserialize<Dictionary<string, string>>(stream);
                        if (dict is not null)
                        {
                            _translations[lang] = dict;
                            // A parsed embedded resource skips the file search for this language.
                            continue;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A read or parse failure is logged, and control falls through to the file
                    // paths below.
                    System.Diagnostics.Trace.WriteLine($"[LordaVan] Failed to load embedded {lang}.json: {ex.Message}");
                }
            }

            // 2) Try file system paths
            string[] searchPaths = {
                basePath is not null ? Path.Combine(basePath, $"{lang}.json") : null!,
                Path.Combine(AppContext.BaseDirectory, "wwwroot", "locales", $"{lang}.json"),
                Path.Combine(AppContext.BaseDirectory, "_content", "LordaVan.Dashboard", "locales", $"{lang}.json"),
                Path.Combine(AppContext.BaseDirectory, "locales", $"{lang}.json"),
            };

            foreach (var path in searchPaths.Where(p => p is not null))
            {
                if (!File.Exists(path)) continue;
                try
                {
                    var json = File.ReadAllText(path);
                    var dict = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
                    if (dict is not null)
                    {
                        _translations[lang] = dict;
                        break;
                    }
                }
                catch { }
            }
        }

        // Log if nothing was loaded
        if (_translations.Count == 0)
        {
            // The defaults are used only when no language loaded at all. If only "de" loaded,
            // English has no table, so a key missing in German comes back as the key itself.
            System.Diagnostics.Trace.WriteLine("[LordaVan] WARNING: No locale files found. Using embedded defaults.");
            _translations["en"] = GetEmbeddedDefaults();
        }
        else
        {
            System.Diagnostics.Trace.WriteLine($"[LordaVan] Loaded {_translations.Count} languages: {string.Join(", ", _translations.Keys)}");
        }

        _loaded = true;
    }

    public void SetLanguage(string lang)
    {
        // An unsupported code is ignored silently and raises no event. Setting the current
        // language again still raises the event.
        if (SupportedLanguages.ContainsKey(lang))
        {
            _currentLanguage = lang;
            OnLanguageChanged?.Invoke();
        }
    }

    public string T(string key)
    {
        // Lazy load with no basePath, so only embedded resources and the fixed AppContext paths
        // are searched.
        if (!_loaded) LoadTranslations();

        if (_translations.TryGetValue(_currentLanguage, out var dict) &&
            dict.TryGetValue(key, out var text))
        {
            return text;
        }

        if (_currentLanguage != "en" &&
            _translations.TryGetValue("en", out var fallback) &&
            fallback.TryGetValue(key, out var fallbackText))
        {
            return fallbackText;
        }

        // Last resort: T("nav.unknown") returns "nav.unknown".
        return key;
    }

    public string T(string key, params object[] args)
    {
        // If the translated text has a placeholder the arguments cannot fill, such as {2} with
        // only two arguments, string.Format throws a FormatException and the unformatted text is
        // returned instead.
        try { return string.Format(T(key), args); }
        catch { return T(key); }
    }

    /// <summary>
    /// Minimal English set covering navigation and common buttons, used only when no locale file
    /// loads.
    /// </summary>
    private static Dictionary<string, string> GetEmbeddedDefaults() => new()
    {
        ["nav.dashboard"] = "Dashboard",
        ["nav.compliance"] = "Compliance",
        ["nav.servers"] = "Servers",
        ["nav.middleware"] = "Middleware",
        ["nav.java"] = "Java SE",
        ["nav.cloud"] = "Cloud Oracle",
        ["nav.scans"] = "Scans",
        ["nav.entitlements"] = "Entitlements",
        ["nav.lms_import"] = "LMS Import",
        ["nav.recommendations"] = "Optimization",
        ["nav.whatif"] = "What-If",
        ["nav.alerts"] = "Alerts",
        ["nav.analytics"] = "Analytics",
        ["nav.reports"] = "Reports",
        ["nav.audit_log"] = "Audit Log",
        ["nav.settings"] = "Settings",
        ["nav.policy_update"] = "Policy Update",
        ["nav.license"] = "License",
        ["nav.company_info"] = "Company Info",
        ["common.loading"] = "Loading...",
        ["common.error"] = "Error",
        ["common.save"] = "Save",
        ["common.cancel"] = "Cancel",
    };
}
