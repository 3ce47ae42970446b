/*
 * Renders the app shell around every routed page: a sidebar with the logo and NavMenu, a top bar
 * with a localized title and disclaimer, a language picker and an edition badge, then the page
 * itself in the content area, followed by an inline style block. All localized text and the dir
 * attribute come from the injected LocalizationService. Picking a language calls
 * OnLanguageChanged, which switches the service's language and replaces the key on the root div.
 * On the next render that new key makes the renderer discard and rebuild the whole layout, page
 * included, so it is drawn again in the new language.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using LordaVan.Dashboard.Services;
namespace LordaVan.Dashboard.Shared
{
    public class MainLayout : LayoutComponentBase
    {
        [Inject] private NavigationManager Nav { get; set; } = default!;
        /// <summary>
        /// Supplies the translated strings through T(key), the current language code and the text
        /// direction used below.
        /// </summary>
        [Inject] private LocalizationService L { get; set; } = default!;
        /// <summary>
        /// Key of the root div. It starts as "en" whatever L.CurrentLanguage holds, and each
        /// language change replaces it with a new value.
        /// </summary>
        private string _langKey = "en";

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "app-layout");
            // Read from the service on every render, so the text direction of the whole layout
            // follows the chosen language.
            __builder.AddAttribute(2, "dir", L.Direction);
            // While the key stays the same, the renderer diffs this div as usual. When the key
            // changes, the old div and everything inside it, NavMenu and Body included, are
            // disposed and created anew rather than updated.
            __builder.SetKey(_langKey);

            __builder.OpenElement(3, "nav");
            __builder.AddAttribute(4, "class", "sidebar");
            __builder.AddMarkupContent(5, "<div class=\"sidebar-brand\"><img src=\"_content/LordaVan.Dashboard/images/logo.png\" alt=\"LordaVan\" class=\"brand-logo\"></div>\n        ");
            __builder.OpenComponent<LordaVan.Dashboard.Shared.NavMenu>(6);
            __builder.CloseComponent();
            __builder.CloseElement();

            __builder.AddMarkupContent(7, "\n    ");

            __builder.OpenElement(8, "main");
            __builder.AddAttribute(9, "class", "main-content");

            __builder.OpenElement(10, "header");
            __builder.AddAttribute(11, "class", "top-bar");

            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "tb-left");
            __builder.OpenElement(14, "h1");
            __builder.AddAttribute(15, "class", "tb-title");
            // Read through L.T on every render, so the title follows whichever language L is set
            // to at that render.
            __builder.AddContent(16, L.T("layout.title"));
            __builder.CloseElement();

            __builder.AddMarkupContent(17, "\n                ");

            __builder.OpenElement(18, "span");
            __builder.AddAttribute(19, "class", "tb-disclaimer");
            __builder.AddMarkupContent(20, "⚠️ ");
            __builder.AddContent(21, L.T("layout.disclaimer"));
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.AddMarkupContent(22, "\n            ");

            __builder.OpenElement(23, "div");
            __builder.AddAttribute(24, "class", "tb-right");

            __builder.OpenElement(25, "div");
            __builder.AddAttribute(26, "class", "lang-wrap");
            __builder.AddMarkupContent(27, "<span class=\"lang-icon\">🌐</span>\n                    ");

            __builder.OpenElement(28, "select");
            __builder.AddAttribute(29, "class", "lang-select");
            // Shows the service's language as the selection. The binding runs one way only, and a
            // user's pick reaches the service only through the onchange handler.
            __builder.AddAttribute(30, "value", L.CurrentLanguage);
            // Created with this component as receiver, so the renderer also re-renders MainLayout
            // after the handler returns.
            __builder.AddAttribute(31, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, __e => OnLanguageChanged(__e)));

            // The option values en, ar, de, fr and ja are the exact codes passed on to
            // L.SetLanguage.
            __builder.OpenElement(32, "option");
            __builder.AddAttribute(33, "value", "en");
            __builder.AddMarkupContent(34, "🇬🇧 English");
            __builder.CloseElement();

            __builder.AddMarkupContent(35, "\n                        ");

            __builder.OpenElement(36, "option");
            __builder.AddAttribute(37, "value", "ar");
            __builder.AddMarkupContent(38, "🇸🇦 العربية");
            __builder.CloseElement();

            __builder.AddMarkupContent(39, "\n                        ");

            __builder.OpenElement(40, "option");
            __builder.AddAttribute(41, "value", "de");
            __builder.AddMarkupContent(42, "🇩🇪 Deutsch");
            __builder.CloseElement();

            __builder.AddMarkupContent(43, "\n                        ");

            __builder.OpenElement(44, "option");
            __builder.AddAttribute(45, "value", "fr");
            __builder.AddMarkupContent(46, "🇫🇷 Français");
            __builder.CloseElement();

            __builder.AddMarkupContent(47, "\n                        ");

            __builder.OpenElement(48, "option");
            __builder.AddAttribute(49, "value", "ja");
            __builder.AddMarkupContent(50, "🇯🇵 日本語");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.AddMarkupContent(51, "\n                ");

            __builder.OpenElement(52, "div");
            __builder.AddAttribute(53, "class", "license-badge");
            __builder.AddMarkupContent(54, "<span class=\"lc-icon\">🛡️</span>\n                    ");

            __builder.OpenElement(55, "span");
            __builder.AddAttribute(56, "class", "lc-text");
            __builder.AddContent(57, L.T("ui.desktop_edition"));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.AddMarkupContent(58, "\n        ");

            __builder.OpenElement(59, "div");
            __builder.AddAttribute(60, "class", "content-area");
            // Body is the page content passed in by RouteView or LayoutView in App.
            __builder.AddContent(61, Body);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(62, "\n\n");

            // This is plain markup, not scoped CSS, so these class rules apply to the whole
            // document while the layout is on screen.
            __builder.AddMarkupContent(63, @"<style>
    .top-bar {
        display: flex; justify-content: space-between; align-items: center;
        padding: 14px 28px; background: rgba(255,255,255,0.02);
        border-bottom: 1px solid rgba(255,255,255,0.05);
        backdrop-filter: blur(10px); -webkit-backdrop-filter: blur(10px);
    }
    .tb-left { display: flex; align-items: center; gap: 16px; }
    .tb-title { color: #fff; font-size: 16px; font-weight: 700; margin: 0; }
    .tb-disclaimer { color: #475569; font-size: 10px; padding: 3px 10px; border-radius: 6px; background: rgba(245,158,11,0.06); border: 1px solid rgba(245,158,11,0.1); }
    .tb-right { display: flex; align-items: center; gap: 10px; }
    .lang-wrap { display: flex; align-items: center; gap: 6px; background: rgba(255,255,255,0.04); border: 1px solid rgba(255,255,255,0.08); border-radius: 8px; padding: 0 4px 0 10px; transition: all 0.2s; }
    .lang-wrap:hover { background: rgba(255,255,255,0.07); border-color: rgba(255,255,255,0.15); }
    .lang-icon { font-size: 14px; opacity: 0.6; }
    .lang-select { background: transparent; border: none; color: #e2e8f0; padding: 7px 8px; font-size: 13px; cursor: pointer; outline: none; min-width: 110px; }
    .lang-select option { background: #1e1e2e; color: #fff; }
    .license-badge { display: flex; align-items: center; gap: 6px; background: rgba(16,185,129,0.08); border: 1px solid rgba(16,185,129,0.15); border-radius: 8px; padding: 7px 14px; }
    .lc-icon { font-size: 14px; }
    .lc-text { color: #6ee7b7; font-size: 12px; font-weight: 600; }
    .sidebar-brand { padding: 16px; display: flex; align-items: center; justify-content: center; border-bottom: 1px solid rgba(255,255,255,0.05); }
    .brand-logo { height: 56px; padding: 6px; background: #fff; border-radius: 10px; transition: transform 0.3s; }
    .brand-logo:hover { transform: scale(1.03); }
</style>");
        }

        /// <summary>
        /// Handles the select's change event, and a null value falls back to "en". For example,
        /// choosing "de" when DateTime.UtcNow.Ticks is 1000 sets the key to "de_1000". The tick
        /// suffix gives each change a key unlike the previous one, and that change of key is what
        /// forces the rebuild.
        /// </summary>
        private void OnLanguageChanged(ChangeEventArgs e)
        {
            var lang = e.Value?.ToString() ?? "en";
            // The language is switched before the key changes and before the render, so the
            // rebuilt components read the new language.
            L.SetLanguage(lang);
            _langKey = lang + "_" + DateTime.UtcNow.Ticks;
            StateHasChanged();
        }
    }
}
