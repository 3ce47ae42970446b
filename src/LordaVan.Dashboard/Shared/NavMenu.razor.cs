/*
 * Renders the dashboard's navigation menu as one fixed tree: an outer container whose text
 * direction comes from the injected localization service, three labelled groups of route links
 * split by thin dividers, a footer, and a style block that lays it all out. Every visible label is
 * looked up through L.T by key, so switching language needs only a re-render, which ChangeLang
 * triggers after passing the new language to the service. The links are framework NavLink
 * components, which add an "active" class when the browser URL matches their href. The stylesheet
 * keys the highlighted state and its edge marker off that class and off the container's dir
 * attribute.
 */
namespace LordaVan.Dashboard.Shared;

/// <summary>
/// Has no parameters and no fields of its own. All output comes from literals here and from the
/// shared L service, so what it shows depends only on the service's current language.
/// </summary>
public class NavMenu : Microsoft.AspNetCore.Components.ComponentBase
{
    /// <summary>
    /// Builds the whole menu in one pass. Each frame carries a literal sequence number that the
    /// renderer uses to pair frames between the previous and the new tree when diffing. These
    /// numbers must be constants, rise in source order and never repeat within this method, or the
    /// diff may pair unrelated frames and rebuild or mislabel elements. When inserting a link, give
    /// it fresh numbers in order.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Outer container. It stays open until the CloseElement just before the style block, so
        // the headings, links, dividers and footer are all its children and sit in its flex
        // column.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "nav-menu");
        // Writes the service's current direction onto the container. The [dir="rtl"] rule in the
        // style block matches this ancestor attribute to move the active-link marker from the left
        // edge to the right. The value is read on every render, so a language change shows only
        // after this component renders again.
        __builder.AddAttribute(2, "dir", L.Direction);
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "nav-section-label");
        // Group headings are looked up by key through L.T, like every link label below. A new
        // heading needs a key that L.T can resolve.
        __builder.AddContent(5, L.T("nav.section_core"));
        __builder.CloseElement();
        // Whitespace-only markup between elements. It adds text nodes, but flex layout ignores
        // whitespace-only text between flex items, so spacing comes from the gap rule instead.
        __builder.AddMarkupContent(6, "\n\n    ");
        // First link, pointing at the app's base path. NavLink renders an anchor and resolves the
        // relative href against the document base. It passes the "class" value through and appends
        // "active" to it while the current URL matches.
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(7);
        __builder.AddComponentParameter(8, "class", "nav-item");
        __builder.AddComponentParameter(9, "href", "");
        // An empty href is a prefix of every URL, so with the default prefix matching this link
        // would be highlighted on every page. NavLinkMatch.All limits it to the exact base URL.
        // Example: at /servers, Prefix would mark both this link and the servers link active,
        // while All marks only the servers link.
        __builder.AddComponentParameter(10, "Match", Microsoft.AspNetCore.Components.Routing.NavLinkMatch.All);
        // ChildContent is the link's inner content: an icon span followed by a localized text
        // span. The lambda runs on each render of this component, so the label is re-read from L
        // every time.
        __builder.AddAttribute(11, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            // The icon and its trailing whitespace go in as one raw markup string because neither
            // depends on data. Only the text span needs a content frame.
            __builder2.AddMarkupContent(12, "<span class=\"nav-icon\">🏢</span>\n        ");
            __builder2.OpenElement(13, "span");
            __builder2.AddAttribute(14, "class", "nav-text");
            __builder2.AddContent(15, L.T("nav.company_info"));
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(16, "\n    ");
        // From here on links keep the default prefix match, so this one also stays active on
        // deeper routes such as lms-import/details. Use Match All only where an href would
        // otherwise be a prefix of unrelated routes.
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(17);
        __builder.AddComponentParameter(18, "class", "nav-item");
        __builder.AddComponentParameter(19, "href", "lms-import");
        __builder.AddAttribute(20, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(21, "<span class=\"nav-icon\">📥</span>\n        ");
            __builder2.OpenElement(22, "span");
            __builder2.AddAttribute(23, "class", "nav-text");
            __builder2.AddContent(24, L.T("nav.lms_import"));
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(25, "\n    ");
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(26);
        __builder.AddComponentParameter(27, "class", "nav-item");
        __builder.AddComponentParameter(28, "href", "dashboard");
        __builder.AddAttribute(29, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(30, "<span class=\"nav-icon\">📊</span>\n        ");
            __builder2.OpenElement(31, "span");
            __builder2.AddAttribute(32, "class", "nav-text");
            __builder2.AddContent(33, L.T("nav.dashboard"));
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(34, "\n    ");
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(35);
        __builder.AddComponentParameter(36, "class", "nav-item");
        __builder.AddComponentParameter(37, "href", "compliance");
        __builder.AddAttribute(38, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(39, "<span class=\"nav-icon\">✅</span>\n        ");
            __builder2.OpenElement(40, "span");
            __builder2.AddAttribute(41, "class", "nav-text");
            __builder2.AddContent(42, L.T("nav.compliance"));
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(43, "\n    ");
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(44);
        __builder.AddComponentParameter(45, "class", "nav-item");
        __builder.AddComponentParameter(46, "href", "servers");
        __builder.AddAttribute(47, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            // The U+FE0F after the symbol requests its emoji rather than its text presentation.
            // The other icons that carry it depend on it the same way, so keep it when copying
            // these strings.
            __builder2.AddMarkupContent(48, "<span class=\"nav-icon\">🖥\uFE0F</span>\n        ");
            __builder2.OpenElement(49, "span");
            __builder2.AddAttribute(50, "class", "nav-text");
            __builder2.AddContent(51, L.T("nav.servers"));
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(52, "\n    ");
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(53);
        __builder.AddComponentParameter(54, "class", "nav-item");
        __builder.AddComponentParameter(55, "href", "middleware");
        __builder.AddAttribute(56, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(57, "<span class=\"nav-icon\">🔧</span>\n        ");
            __builder2.OpenElement(58, "span");
            __builder2.AddAttribute(59, "class", "nav-text");
            __builder2.AddContent(60, L.T("nav.middleware"));
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(61, "\n    ");
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(62);
        __builder.AddComponentParameter(63, "class", "nav-item");
        __builder.AddComponentParameter(64, "href", "java");
        __builder.AddAttribute(65, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(66, "<span class=\"nav-icon\">☕</span>\n        ");
            __builder2.OpenElement(67, "span");
            __builder2.AddAttribute(68, "class", "nav-text");
            __builder2.AddContent(69, L.T("nav.java"));
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(70, "\n    ");
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(71);
        __builder.AddComponentParameter(72, "class", "nav-item");
        __builder.AddComponentParameter(73, "href", "cloud");
        __builder.AddAttribute(74, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(75, "<span class=\"nav-icon\">☁\uFE0F</span>\n        ");
            __builder2.OpenElement(76, "span");
            __builder2.AddAttribute(77, "class", "nav-text");
            __builder2.AddContent(78, L.T("nav.cloud"));
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(79, "\n    ");
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(80);
        __builder.AddComponentParameter(81, "class", "nav-item");
        __builder.AddComponentParameter(82, "href", "scans");
        __builder.AddAttribute(83, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(84, "<span class=\"nav-icon\">🔍</span>\n        ");
            __builder2.OpenElement(85, "span");
            __builder2.AddAttribute(86, "class", "nav-text");
            __builder2.AddContent(87, L.T("nav.scans"));
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(88, "\n    ");
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(89);
        __builder.AddComponentParameter(90, "class", "nav-item");
        __builder.AddComponentParameter(91, "href", "entitlements");
        __builder.AddAttribute(92, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(93, "<span class=\"nav-icon\">📋</span>\n        ");
            __builder2.OpenElement(94, "span");
            __builder2.AddAttribute(95, "class", "nav-text");
            __builder2.AddContent(96, L.T("nav.entitlements"));
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        // Ends the core group. The divider is raw markup because it carries no data, and the same
        // markup separates the next two groups.
        __builder.AddMarkupContent(97, "\n\n    <div class=\"nav-separator\"></div>\n\n    \n    ");
        // The second group repeats the same pattern: a localized heading, then links built exactly
        // like the ones above.
        __builder.OpenElement(98, "div");
        __builder.AddAttribute(99, "class", "nav-section-label");
        __builder.AddContent(100, L.T("nav.section_intelligence"));
        __builder.CloseElement();
        __builder.AddMarkupContent(101, "\n\n    ");
        // Prefix matching applies here too, so each of these links stays highlighted on any route
        // under its own path.
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(102);
        __builder.AddComponentParameter(103, "class", "nav-item");
        __builder.AddComponentParameter(104, "href", "recommendations");
        __builder.AddAttribute(105, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(106, "<span class=\"nav-icon\">💡</span>\n        ");
            __builder2.OpenElement(107, "span");
            __builder2.AddAttribute(108, "class", "nav-text");
            __builder2.AddContent(109, L.T("nav.optimization"));
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(110, "\n    ");
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(111);
        __builder.AddComponentParameter(112, "class", "nav-item");
        __builder.AddComponentParameter(113, "href", "what-if");
        __builder.AddAttribute(114, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(115, "<span class=\"nav-icon\">🔮</span>\n        ");
            __builder2.OpenElement(116, "span");
            __builder2.AddAttribute(117, "class", "nav-text");
            __builder2.AddContent(118, L.T("nav.whatif"));
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(119, "\n    ");
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(120);
        __builder.AddComponentParameter(121, "class", "nav-item");
        __builder.AddComponentParameter(122, "href", "alerts");
        __builder.AddAttribute(123, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(124, "<span class=\"nav-icon\">🔔</span>\n        ");
            __builder2.OpenElement(125, "span");
            __builder2.AddAttribute(126, "class", "nav-text");
            __builder2.AddContent(127, L.T("nav.alerts"));
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(128, "\n    ");
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(129);
        __builder.AddComponentParameter(130, "class", "nav-item");
        __builder.AddComponentParameter(131, "href", "analytics");
        __builder.AddAttribute(132, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(133, "<span class=\"nav-icon\">📈</span>\n        ");
            __builder2.OpenElement(134, "span");
            __builder2.AddAttribute(135, "class", "nav-text");
            __builder2.AddContent(136, L.T("nav.analytics"));
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(137, "\n    ");
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(138);
        __builder.AddComponentParameter(139, "class", "nav-item");
        __builder.AddComponentParameter(140, "href", "reports");
        __builder.AddAttribute(141, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(142, "<span class=\"nav-icon\">📄</span>\n        ");
            __builder2.OpenElement(143, "span");
            __builder2.AddAttribute(144, "class", "nav-text");
            __builder2.AddContent(145, L.T("nav.reports"));
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        // Same divider markup, this time placed before the admin group.
        __builder.AddMarkupContent(146, "\n\n    <div class=\"nav-separator\"></div>\n\n    \n    ");
        // Heading of the last group, again resolved by key so it follows the current language.
        __builder.OpenElement(147, "div");
        __builder.AddAttribute(148, "class", "nav-section-label");
        __builder.AddContent(149, L.T("nav.section_admin"));
        __builder.CloseElement();
        __builder.AddMarkupContent(150, "\n\n    ");
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(151);
        __builder.AddComponentParameter(152, "class", "nav-item");
        __builder.AddComponentParameter(153, "href", "audit-log");
        __builder.AddAttribute(154, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(155, "<span class=\"nav-icon\">📝</span>\n        ");
            __builder2.OpenElement(156, "span");
            __builder2.AddAttribute(157, "class", "nav-text");
            __builder2.AddContent(158, L.T("nav.audit_log"));
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(159, "\n    ");
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(160);
        __builder.AddComponentParameter(161, "class", "nav-item");
        __builder.AddComponentParameter(162, "href", "settings");
        __builder.AddAttribute(163, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(164, "<span class=\"nav-icon\">⚙\uFE0F</span>\n        ");
            __builder2.OpenElement(165, "span");
            __builder2.AddAttribute(166, "class", "nav-text");
            __builder2.AddContent(167, L.T("nav.settings"));
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(168, "\n    ");
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(169);
        __builder.AddComponentParameter(170, "class", "nav-item");
        __builder.AddComponentParameter(171, "href", "policy-update");
        __builder.AddAttribute(172, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(173, "<span class=\"nav-icon\">🛡\uFE0F</span>\n        ");
            __builder2.OpenElement(174, "span");
            __builder2.AddAttribute(175, "class", "nav-text");
            __builder2.AddContent(176, L.T("nav.policy_update"));
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(177, "\n    ");
        // Last link in the admin group. After it come only the footer and the close of the
        // container.
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(178);
        __builder.AddComponentParameter(179, "class", "nav-item");
        __builder.AddComponentParameter(180, "href", "activate");
        __builder.AddAttribute(181, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(182, "<span class=\"nav-icon\">🔑</span>\n        ");
            __builder2.OpenElement(183, "span");
            __builder2.AddAttribute(184, "class", "nav-text");
            __builder2.AddContent(185, L.T("nav.license"));
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(186, "\n\n    \n    ");
        // The footer is fixed markup, not a key lookup, so its version text is the same in every
        // language and must be edited here by hand. Its margin-top:auto rule pushes it to the
        // bottom of the container's flex column when the links are shorter than the menu height.
        __builder.AddMarkupContent(187, "<div class=\"nav-footer\"><div class=\"nav-version\">v2.5.0</div></div>");
        // Closes the outer container opened first, so the style block below is its sibling, not
        // its child.
        __builder.CloseElement();
        __builder.AddMarkupContent(188, "\n\n");
        // Inline stylesheet emitted together with the menu. A plain style element applies to the
        // whole document, not just this component, so these class names also style any element
        // elsewhere that uses them. The menu's height is the viewport minus a fixed offset, and
        // the menu scrolls vertically when the links overflow. The hover and active rules only
        // work because NavLink adds "active" beside "nav-item" on the same anchor.
        __builder.AddMarkupContent(189, @"<style>
    .nav-menu {
        display: flex;
        flex-direction: column;
        padding: 8px;
        gap: 2px;
        height: calc(100vh - 90px);
        overflow-y: auto;
        scrollbar-width: thin;
        scrollbar-color: rgba(255,255,255,0.08) transparent;
    }
    .nav-menu::-webkit-scrollbar {
        width: 4px;
    }
    .nav-menu::-webkit-scrollbar-track {
        background: transparent;
    }
    .nav-menu::-webkit-scrollbar-thumb {
        background: rgba(255,255,255,0.08);
        border-radius: 2px;
    }

    /* ═══ Section Labels ═══ */
    .nav-section-label {
        color: #475569;
        font-size: 10px;
        font-weight: 700;
        text-transform: uppercase;
        letter-spacing: 1.5px;
        padding: 12px 14px 6px;
        user-select: none;
    }

    /* ═══ Nav Items ═══ */
    .nav-item {
        display: flex;
        align-items: center;
        gap: 12px;
        padding: 10px 14px;
        border-radius: 10px;
        color: #94a3b8;
        text-decoration: none;
        font-size: 13px;
        font-weight: 500;
        transition: all 0.2s ease;
        position: relative;
        overflow: hidden;
    }
    .nav-item::before {
        content: '';
        position: absolute;
        inset: 0;
        background: linear-gradient(90deg, rgba(59,130,246,0.08), transparent);
        opacity: 0;
        transition: opacity 0.2s ease;
        pointer-events: none;
    }
    .nav-item:hover {
        color: #e2e8f0;
        background: rgba(255,255,255,0.04);
    }
    .nav-item:hover::before {
        opacity: 1;
    }
    .nav-item:hover .nav-icon {
        transform: scale(1.15);
    }

    /* ═══ Active State ═══ */
    .nav-item.active {
        color: #fff;
        background: linear-gradient(135deg, rgba(59,130,246,0.15), rgba(59,130,246,0.08));
        font-weight: 600;
    }
    .nav-item.active::after {
        content: '';
        position: absolute;
        left: 0;
        top: 50%;
        transform: translateY(-50%);
        width: 3px;
        height: 20px;
        background: #3b82f6;
        border-radius: 0 3px 3px 0;
        box-shadow: 0 0 8px rgba(59,130,246,0.5);
    }
    [dir=""rtl""] .nav-item.active::after {
        left: auto;
        right: 0;
        border-radius: 3px 0 0 3px;
    }

    /* ═══ Icon ═══ */
    .nav-icon {
        font-size: 16px;
        width: 24px;
        text-align: center;
        flex-shrink: 0;
        transition: transform 0.2s ease;
    }

    /* ═══ Text ═══ */
    .nav-text {
        white-space: nowrap;
        overflow: hidden;
        text-overflow: ellipsis;
    }

    /* ═══ Separator ═══ */
    .nav-separator {
        height: 1px;
        background: linear-gradient(90deg, transparent, rgba(255,255,255,0.06), transparent);
        margin: 6px 14px;
    }

    /* ═══ Footer ═══ */
    .nav-footer {
        margin-top: auto;
        padding: 12px 14px;
        text-align: center;
    }
    .nav-version {
        color: #334155;
        font-size: 10px;
        font-weight: 600;
        letter-spacing: 0.5px;
    }
</style>");
    }

    /// <summary>
    /// Handles a change event that carries a language code. It hands the value to the service, then
    /// forces a render so the direction and all labels follow the new language.
    /// </summary>
    private void ChangeLang(Microsoft.AspNetCore.Components.ChangeEventArgs e)
    {
        // A null event value falls back to "en", so the service never receives null from here. Any
        // non-null value is passed on as its string form without checking.
        L.SetLanguage(e.Value?.ToString() ?? "en");
        // Queues a render of this component. The render builds new ChildContent for each NavLink,
        // so their labels update as well. Other components that show localized text update only if
        // something else re-renders them.
        StateHasChanged();
    }

    /// <summary>
    /// Set by dependency injection when the component is created, before BuildRenderTree first
    /// runs. Rendering depends on it, because every label and the dir attribute read from it.
    /// Creating the component fails if no LocalizationService is registered.
    /// </summary>
    [Microsoft.AspNetCore.Components.Inject]
    private LordaVan.Dashboard.Services.LocalizationService L { get; set; }
}
