/*
 * Renders a dashboard page at /java that summarises Java installations fetched once from the
 * injected Api service, building all of its markup by hand through RenderTreeBuilder instead of a
 * Razor template. OnInitializedAsync loads a JavaSummaryDto into _data and clears _loading.
 * BuildRenderTree then picks one of three outputs: a loading spinner, an empty-state panel, or the
 * full dashboard of summary cards, distribution and license-risk cards, an optional subscription
 * banner and a per-host table. Each Render helper appends to the same builder in page order, so
 * sequence numbers rise from one helper to the next. Percentages come from GetPct, currency text
 * from FormatMoney, and a stylesheet string closes every render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using LordaVan.Dashboard.Services;

namespace LordaVan.Dashboard.Pages;

[Route("/java")]
public class Java : ComponentBase
{
    /// <summary>
    /// Both properties are set by dependency injection before OnInitializedAsync runs. The default!
    /// initializer only silences the nullable warning, so neither may be read from a constructor.
    /// Every label key on the page is passed to L.T through this property.
    /// </summary>
    [Inject] private LocalizationService L { get; set; } = default!;
    /// <summary>
    /// Only GetJavaSummaryAsync is called on this service, once per component instance.
    /// </summary>
    [Inject] private LordaVanLocalService Api { get; set; } = default!;

    /// <summary>
    /// Holds the fetched summary. It is null before the load finishes and after a failed load; once
    /// _loading is false, BuildRenderTree treats null the same as a summary with no installations.
    /// </summary>
    private JavaSummaryDto? _data;
    /// <summary>
    /// Starts true because Blazor renders once while OnInitializedAsync is still awaiting. That
    /// first render must show the loader, not the empty state.
    /// </summary>
    private bool _loading = true;

    /// <summary>
    /// Runs once per component instance. Any exception from the call is swallowed and leaves _data
    /// null, so a failed request renders the empty-state panel and no error text. The finally block
    /// clears _loading in both outcomes, and Blazor re-renders automatically when this task
    /// completes, which brings in the new state.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try { _data = await Api.GetJavaSummaryAsync(); }
        catch { _data = null; }
        finally { _loading = false; }
    }

    /// <summary>
    /// Turns a count into a whole percentage of TotalInstallations by truncating, not rounding. For
    /// example, 1 of 3 gives 33.33, shown as 33, and 2 of 3 gives 66. It returns 0 when there is no
    /// data or the total is zero, so callers never divide by zero. Multiplying by 100.0 moves the
    /// arithmetic into double before dividing; integer division would drop the fraction first and
    /// give 0 for any count below the total.
    /// </summary>
    private int GetPct(int count) => _data is null || _data.TotalInstallations == 0 ? 0 : (int)(count * 100.0 / _data.TotalInstallations);

    /// <summary>
    /// Shortens a dollar amount for display using the current culture's number format; callers add
    /// the dollar sign themselves. The checks run from largest to smallest, so a million-sized
    /// amount never reaches the K branch. Worked values: 2,450,000 becomes 2.5M, 12,600 becomes
    /// 12.6 and is rounded by N0 to 13K, and 840.4 becomes 840.
    /// </summary>
    private string FormatMoney(decimal amount)
    {
        if (amount >= 1_000_000m) return $"{amount / 1_000_000m:N1}M";
        if (amount >= 1_000m) return $"{amount / 1_000m:N0}K";
        // Zero and negative amounts also land here, so a cost of 0 is shown as 0.
        return $"{amount:N0}";
    }

    /// <summary>
    /// Emits the page title, the header, one of three body states and the stylesheet. The state is
    /// chosen in order: _loading first, then a null summary or one with no installations, then the
    /// full dashboard. A failed fetch reaches the second branch because OnInitializedAsync leaves
    /// _data null. Sequence numbers here and in the helpers are literal constants that increase in
    /// emission order. Blazor matches frames between renders by these numbers, so a new frame needs
    /// its own constant. Reusing one constant for each pass through a loop is expected.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle receives its text as a ChildContent fragment. The two AddContent calls run on
        // the fragment's own builder, giving the fixed prefix followed by the nav.java text.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, "LordaVan - ");
            title.AddContent(3, L.T("nav.java"));
        }));
        builder.CloseComponent();
        // Literal whitespace frames like this one reproduce the spacing a template would emit
        // between elements and carry no content.
        builder.AddMarkupContent(4, "\n\n");

        RenderHeader(builder);

        if (_loading)
        {
            // The loading markup gets a sequence number between the header's and the empty panel's
            // because it is emitted between them.
            builder.AddMarkupContent(14, LoadingMarkup);
        }
        else if (_data is null || !_data.Installations.Any())
        {
            // Reached both for a summary whose Installations list is empty and for a failed load.
            RenderEmpty(builder);
        }
        else
        {
            // Sections render in this fixed order. The subscription banner sits between the risk
            // cards and the table and is skipped entirely when no installation requires a license.
            RenderSummary(builder, _data);
            RenderBreakdown(builder, _data);
            if (_data.RequireLicenseCount > 0)
                RenderSubscriptionAlert(builder, _data);
            RenderInstallations(builder, _data);
        }

        // The style block is emitted on every branch, loading and empty included, so those states
        // are styled as well. A plain style element applies its rules to the whole document while
        // the page is shown.
        builder.AddMarkupContent(342, PageStyles);
    }

    /// <summary>
    /// Writes the title row shown above all three states. The icon goes in as raw markup, while the
    /// localized heading and subtitle go through AddContent and are therefore encoded as text.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "page-header fade-in");
        builder.OpenElement(7, "h2");
        builder.AddMarkupContent(8, "<span class=\"page-icon\">☕</span> ");
        builder.AddContent(9, L.T("java.title"));
        builder.CloseElement();
        builder.AddMarkupContent(10, "\n    ");
        builder.OpenElement(11, "p");
        builder.AddAttribute(12, "class", "text-muted");
        builder.AddContent(13, L.T("java.subtitle"));
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shared panel for an empty inventory and a failed load, which the page cannot tell apart. Its
    /// heading, description and smaller note are all localized keys.
    /// </summary>
    private void RenderEmpty(RenderTreeBuilder builder)
    {
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "empty-state");
        builder.AddMarkupContent(17, "<div class=\"empty-icon\">☕</div>\n        ");
        builder.OpenElement(18, "h3");
        builder.AddContent(19, L.T("java.no_installs"));
        builder.CloseElement();
        builder.AddMarkupContent(20, "\n        ");
        builder.OpenElement(21, "p");
        builder.AddAttribute(22, "class", "text-muted");
        builder.AddContent(23, L.T("java.empty_desc"));
        builder.CloseElement();
        builder.AddMarkupContent(24, "\n        ");
        builder.OpenElement(25, "p");
        builder.AddAttribute(26, "class", "text-muted");
        builder.AddAttribute(27, "style", "font-size: 12px; margin-top: 8px;");
        builder.AddContent(28, L.T("java.empty_note"));
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds four cards inside one grid: total installations, Oracle count, license-required count
    /// and estimated annual cost. The three flags computed first decide, card by card, between
    /// warning or danger styling and neutral or good styling. For example, an OracleJavaCount of 3
    /// gives an amber border, a warning icon and a percentage badge, while 0 gives a green check
    /// and no badge. When a flag is false the class string ends in a trailing space, which browsers
    /// ignore.
    /// </summary>
    private void RenderSummary(RenderTreeBuilder builder, JavaSummaryDto data)
    {
        var hasOracle = data.OracleJavaCount > 0;
        var needsLicense = data.RequireLicenseCount > 0;
        // Compared against a decimal zero literal, so a zero or negative cost keeps the slate icon
        // and the plain value colour.
        var hasCost = data.EstimatedAnnualCostUSD > 0m;

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "summary-grid");

        // Total installations
        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "summary-card card-anim");
        builder.AddAttribute(33, "style", "animation-delay: 0s;");
        builder.AddMarkupContent(34, "<div class=\"sc-icon-wrap sc-icon-blue\"><span>☕</span></div>\n            ");
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "sc-body");
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "sc-value");
        // The total is read from the DTO's TotalInstallations field, not counted from
        // Installations. The same field is the divisor in every percentage on the page.
        builder.AddContent(39, data.TotalInstallations);
        builder.CloseElement();
        builder.AddMarkupContent(40, "\n                ");
        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "sc-label");
        builder.AddContent(43, L.T("java.total"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(44, "\n        ");

        // Oracle Java
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "summary-card card-anim " + (hasOracle ? "sc-border-warn" : ""));
        builder.AddAttribute(47, "style", "animation-delay: 0.08s;");
        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "sc-icon-wrap " + (hasOracle ? "sc-icon-amber" : "sc-icon-green"));
        builder.OpenElement(50, "span");
        // The trailing U+FE0F variation selector asks for the emoji form of the warning sign, not
        // the plain text glyph.
        builder.AddContent(51, hasOracle ? "⚠\uFE0F" : "✅");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(52, "\n            ");
        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "sc-body");
        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "sc-value " + (hasOracle ? "sc-warn" : "sc-good"));
        builder.AddContent(57, data.OracleJavaCount);
        builder.CloseElement();
        builder.AddMarkupContent(58, "\n                ");
        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "sc-label");
        builder.AddContent(61, L.T("java.oracle_java"));
        builder.CloseElement();
        builder.CloseElement();
        // Shown only for a nonzero Oracle count. With 3 Oracle installs out of 8, GetPct gives 37
        // and the badge reads 37%.
        if (hasOracle)
        {
            builder.OpenElement(62, "span");
            builder.AddAttribute(63, "class", "sc-pct sc-pct-warn");
            builder.AddContent(64, GetPct(data.OracleJavaCount));
            builder.AddContent(65, "%");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(66, "\n        ");

        // License required
        builder.OpenElement(67, "div");
        // The license card uses the danger palette, a red border and icon, where the Oracle card
        // uses amber. An open padlock marks a nonzero count and a closed one marks zero.
        builder.AddAttribute(68, "class", "summary-card card-anim " + (needsLicense ? "sc-border-danger" : ""));
        builder.AddAttribute(69, "style", "animation-delay: 0.16s;");
        builder.OpenElement(70, "div");
        builder.AddAttribute(71, "class", "sc-icon-wrap " + (needsLicense ? "sc-icon-red" : "sc-icon-green"));
        builder.OpenElement(72, "span");
        builder.AddContent(73, needsLicense ? "🔓" : "🔒");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(74, "\n            ");
        builder.OpenElement(75, "div");
        builder.AddAttribute(76, "class", "sc-body");
        builder.OpenElement(77, "div");
        builder.AddAttribute(78, "class", "sc-value " + (needsLicense ? "sc-danger" : "sc-good"));
        builder.AddContent(79, data.RequireLicenseCount);
        builder.CloseElement();
        builder.AddMarkupContent(80, "\n                ");
        builder.OpenElement(81, "div");
        builder.AddAttribute(82, "class", "sc-label");
        builder.AddContent(83, L.T("java.license_required"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(84, "\n        ");

        // Annual cost
        builder.OpenElement(85, "div");
        builder.AddAttribute(86, "class", "summary-card card-anim " + (hasCost ? "sc-border-danger" : ""));
        builder.AddAttribute(87, "style", "animation-delay: 0.24s;");
        builder.OpenElement(88, "div");
        builder.AddAttribute(89, "class", "sc-icon-wrap " + (hasCost ? "sc-icon-red" : "sc-icon-slate"));
        builder.AddMarkupContent(90, "<span>💸</span>");
        builder.CloseElement();
        builder.AddMarkupContent(91, "\n            ");
        builder.OpenElement(92, "div");
        builder.AddAttribute(93, "class", "sc-body");
        builder.OpenElement(94, "div");
        builder.AddAttribute(95, "class", "sc-value " + (hasCost ? "sc-danger" : ""));
        // The dollar sign is a separate styled span, so FormatMoney supplies only the number and
        // suffix, for example 48K for 48,200.
        builder.AddMarkupContent(96, "<span class=\"sc-currency\">$</span>");
        builder.AddContent(97, FormatMoney(data.EstimatedAnnualCostUSD));
        builder.CloseElement();
        builder.AddMarkupContent(98, "\n                ");
        builder.OpenElement(99, "div");
        builder.AddAttribute(100, "class", "sc-label");
        builder.AddContent(101, L.T("java.annual_cost"));
        builder.CloseElement();
        builder.CloseElement();
        // The /yr tag appears only for a positive cost, matching the danger border chosen by
        // hasCost.
        if (hasCost)
        {
            builder.AddMarkupContent(102, "<span class=\"sc-pct sc-pct-danger\">/yr</span>");
        }
        // The first close ends the cost card and the second ends the summary grid opened at the
        // top. Each CloseElement pairs with the most recent open element, so dropping or moving
        // one would misnest every later section.
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Builds the two-column middle row: a distribution list on the left and a license-risk card on
    /// the right. The left card groups installations by Distribution and lists the largest groups
    /// first. Ties keep the order in which each distribution first appears, because GroupBy yields
    /// groups in first-appearance order and OrderByDescending is a stable sort. The right card
    /// shows two split bars and up to five version badges.
    /// </summary>
    private void RenderBreakdown(RenderTreeBuilder builder, JavaSummaryDto data)
    {
        builder.OpenElement(103, "div");
        builder.AddAttribute(104, "class", "mid-grid");

        // Distribution breakdown
        builder.OpenElement(105, "div");
        builder.AddAttribute(106, "class", "card mid-card card-anim");
        builder.AddAttribute(107, "style", "animation-delay: 0.3s;");
        // Card headings are raw markup strings, so their English text is inserted as is, without
        // encoding.
        builder.AddMarkupContent(108, "<div class=\"card-header\"><h3><span class=\"card-hdr-icon\">📊</span> Distribution Breakdown</h3></div>\n            ");
        builder.OpenElement(109, "div");
        builder.AddAttribute(110, "class", "dist-list");
        foreach (var group in data.Installations.GroupBy(i => i.Distribution).OrderByDescending(g => g.Count()))
        {
            var count = group.Count();
            // Each row's share is computed inline against TotalInstallations with the same
            // truncation as GetPct. A group of 3 in a total of 8 gives 37.5, shown as 37%.
            var pct = (int)(count * 100.0 / data.TotalInstallations);
            // A distribution counts as Oracle when any one of its installations is flagged. A
            // single flagged entry therefore switches the row's icon, sublabel and bar colour to
            // the warning style.
            var isOracle = group.Any(i => i.IsOracleJava);

            builder.OpenElement(111, "div");
            builder.AddAttribute(112, "class", "dist-row");
            builder.OpenElement(113, "div");
            builder.AddAttribute(114, "class", "dist-info");
            builder.OpenElement(115, "span");
            builder.AddAttribute(116, "class", "dist-icon " + (isOracle ? "dist-icon-warn" : "dist-icon-ok"));
            builder.AddContent(117, isOracle ? "⚠\uFE0F" : "✅");
            builder.CloseElement();
            builder.AddMarkupContent(118, "\n                            ");
            builder.OpenElement(119, "div");
            builder.OpenElement(120, "div");
            builder.AddAttribute(121, "class", "dist-name");
            builder.AddContent(122, group.Key);
            builder.CloseElement();
            builder.AddMarkupContent(123, "\n                                ");
            builder.OpenElement(124, "div");
            builder.AddAttribute(125, "class", "dist-sub");
            builder.AddContent(126, isOracle ? "Oracle Java" : "Free / Open Source");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(127, "\n                        ");
            builder.OpenElement(128, "div");
            builder.AddAttribute(129, "class", "dist-bar-area");
            builder.OpenElement(130, "div");
            builder.AddAttribute(131, "class", "dist-bar");
            builder.OpenElement(132, "div");
            builder.AddAttribute(133, "class", "dist-fill " + (isOracle ? "dist-fill-warn" : "dist-fill-ok") + " bar-anim");
            // The share goes to CSS as the --bar-w custom property. The dist-fill class starts at
            // width 0, and the barFill animation grows it to var(--bar-w) after a half-second
            // delay, so the bar fills from empty to its share.
            builder.AddAttribute(134, "style", "--bar-w: " + pct + "%");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(135, "\n                        ");
            builder.OpenElement(136, "div");
            builder.AddAttribute(137, "class", "dist-count");
            builder.OpenElement(138, "span");
            builder.AddAttribute(139, "class", "dist-num");
            builder.AddContent(140, count);
            builder.CloseElement();
            builder.AddMarkupContent(141, "\n                            ");
            builder.OpenElement(142, "span");
            builder.AddAttribute(143, "class", "dist-pct");
            builder.AddContent(144, pct);
            builder.AddContent(145, "%");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(146, "\n\n        \n        ");

        // License risk
        builder.OpenElement(147, "div");
        builder.AddAttribute(148, "class", "card mid-card card-anim");
        builder.AddAttribute(149, "style", "animation-delay: 0.36s;");
        builder.AddMarkupContent(150, "<div class=\"card-header\"><h3><span class=\"card-hdr-icon\">🔐</span> License Risk</h3></div>\n            ");
        builder.OpenElement(151, "div");
        builder.AddAttribute(152, "class", "risk-visual");

        builder.OpenElement(153, "div");
        builder.AddAttribute(154, "class", "rv-section");
        builder.AddMarkupContent(155, "<div class=\"rv-label\">Oracle vs Free</div>\n                    ");
        builder.OpenElement(156, "div");
        builder.AddAttribute(157, "class", "rv-bar");
        // The Oracle and free segments get oraclePct and 100 minus it, so together they always
        // span the full bar. For example, 37% Oracle leaves 63% free. Any remainder lost to
        // truncation in GetPct ends up in the free segment.
        var oraclePct = GetPct(data.OracleJavaCount);
        builder.OpenElement(158, "div");
        builder.AddAttribute(159, "class", "rv-seg rv-oracle");
        builder.AddAttribute(160, "style", "width: " + oraclePct + "%");
        builder.CloseElement();
        builder.AddMarkupContent(161, "\n                        ");
        builder.OpenElement(162, "div");
        builder.AddAttribute(163, "class", "rv-seg rv-free");
        builder.AddAttribute(164, "style", "width: " + (100 - oraclePct) + "%");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(165, "\n                    ");
        builder.OpenElement(166, "div");
        builder.AddAttribute(167, "class", "rv-legend");
        builder.OpenElement(168, "span");
        builder.AddAttribute(169, "class", "rv-leg");
        builder.AddMarkupContent(170, "<span class=\"rv-dot rv-dot-oracle\"></span> Oracle: ");
        builder.AddContent(171, data.OracleJavaCount);
        builder.CloseElement();
        builder.AddMarkupContent(172, "\n                        ");
        builder.OpenElement(173, "span");
        builder.AddAttribute(174, "class", "rv-leg");
        builder.AddMarkupContent(175, "<span class=\"rv-dot rv-dot-free\"></span> Free: ");
        // The free count is the total minus the Oracle count, not a count of unflagged entries in
        // the list.
        builder.AddContent(176, data.TotalInstallations - data.OracleJavaCount);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(177, "\n\n                \n                ");

        builder.OpenElement(178, "div");
        builder.AddAttribute(179, "class", "rv-section");
        builder.AddMarkupContent(180, "<div class=\"rv-label\">LTS Coverage</div>");
        // LTS installations are counted from the Installations list itself, but GetPct still
        // divides by TotalInstallations. With 5 LTS out of 8, the blue segment is 62%, the grey
        // one 38%, and the non-LTS legend shows 8 minus 5, which is 3.
        var ltsCount = data.Installations.Count(i => i.IsLTS);
        var ltsPct = GetPct(ltsCount);
        builder.OpenElement(181, "div");
        builder.AddAttribute(182, "class", "rv-bar");
        builder.OpenElement(183, "div");
        builder.AddAttribute(184, "class", "rv-seg rv-lts");
        builder.AddAttribute(185, "style", "width: " + ltsPct + "%");
        builder.CloseElement();
        builder.AddMarkupContent(186, "\n                        ");
        builder.OpenElement(187, "div");
        builder.AddAttribute(188, "class", "rv-seg rv-nonlts");
        builder.AddAttribute(189, "style", "width: " + (100 - ltsPct) + "%");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(190, "\n                    ");
        builder.OpenElement(191, "div");
        builder.AddAttribute(192, "class", "rv-legend");
        builder.OpenElement(193, "span");
        builder.AddAttribute(194, "class", "rv-leg");
        builder.AddMarkupContent(195, "<span class=\"rv-dot rv-dot-lts\"></span> LTS: ");
        builder.AddContent(196, ltsCount);
        builder.CloseElement();
        builder.AddMarkupContent(197, "\n                        ");
        builder.OpenElement(198, "span");
        builder.AddAttribute(199, "class", "rv-leg");
        builder.AddMarkupContent(200, "<span class=\"rv-dot rv-dot-nonlts\"></span> Non-LTS: ");
        builder.AddContent(201, data.TotalInstallations - ltsCount);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(202, "\n\n                \n                ");

        builder.OpenElement(203, "div");
        builder.AddAttribute(204, "class", "rv-versions");
        // Groups by a composed label such as Java 17, so versions are keyed by MajorVersion alone.
        // The five largest groups become badges, or fewer when there are fewer distinct majors.
        // Ties keep first-appearance order, as in the distribution list.
        var topVersions = data.Installations
            .GroupBy(i => $"Java {i.MajorVersion}")
            .OrderByDescending(g => g.Count())
            .Take(5);
        foreach (var version in topVersions)
        {
            builder.OpenElement(205, "div");
            builder.AddAttribute(206, "class", "rv-ver-badge");
            builder.OpenElement(207, "span");
            builder.AddAttribute(208, "class", "rv-ver-name");
            builder.AddContent(209, version.Key);
            builder.CloseElement();
            builder.AddMarkupContent(210, "\n                            ");
            builder.OpenElement(211, "span");
            builder.AddAttribute(212, "class", "rv-ver-count");
            builder.AddContent(213, version.Count());
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // These three closes end the risk-visual container, the license-risk card and the mid-grid
        // row, in that order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Called only when RequireLicenseCount is above zero. It repeats the estimated annual cost
    /// from the summary card in larger type, built from three frames: the dollar sign, the
    /// FormatMoney text and a /yr suffix. The warning sentence is a localized key; the title and
    /// the cost label are fixed markup.
    /// </summary>
    private void RenderSubscriptionAlert(RenderTreeBuilder builder, JavaSummaryDto data)
    {
        builder.OpenElement(214, "div");
        builder.AddAttribute(215, "class", "alert-banner card-anim");
        builder.AddAttribute(216, "style", "animation-delay: 0.4s;");
        builder.AddMarkupContent(217, "<div class=\"alert-banner-icon\">⚠\uFE0F</div>\n            ");
        builder.OpenElement(218, "div");
        builder.AddAttribute(219, "class", "alert-banner-body");
        builder.AddMarkupContent(220, "<div class=\"alert-banner-title\">Java Subscription Required</div>\n                ");
        builder.OpenElement(221, "div");
        builder.AddAttribute(222, "class", "alert-banner-msg");
        builder.AddContent(223, L.T("java.subscription_warning"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(224, "\n            ");
        builder.OpenElement(225, "div");
        builder.AddAttribute(226, "class", "alert-banner-cost");
        builder.AddMarkupContent(227, "<div class=\"abc-label\">Estimated Cost</div>\n                ");
        builder.OpenElement(228, "div");
        builder.AddAttribute(229, "class", "abc-value");
        builder.AddContent(230, "$");
        builder.AddContent(231, FormatMoney(data.EstimatedAnnualCostUSD));
        builder.AddMarkupContent(232, "<span class=\"abc-yr\">/yr</span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the per-installation table: a card header with a count badge, a header row of column
    /// titles, and one row of eight cells per installation. Cells are written in the same order as
    /// the header titles, so adding or moving a column means changing both places together.
    /// </summary>
    private void RenderInstallations(RenderTreeBuilder builder, JavaSummaryDto data)
    {
        builder.OpenElement(233, "div");
        builder.AddAttribute(234, "class", "card table-card card-anim");
        builder.AddAttribute(235, "style", "animation-delay: 0.46s;");
        builder.OpenElement(236, "div");
        builder.AddAttribute(237, "class", "card-header");
        builder.AddMarkupContent(238, "<h3><span class=\"card-hdr-icon\">🗄\uFE0F</span> Java Installations</h3>\n            ");
        builder.OpenElement(239, "span");
        builder.AddAttribute(240, "class", "card-badge");
        // The badge uses TotalInstallations, like the summary card, followed by a fixed English
        // word.
        builder.AddContent(241, data.TotalInstallations);
        builder.AddContent(242, " installations");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(243, "\n        ");

        builder.OpenElement(244, "div");
        builder.AddAttribute(245, "class", "table-wrapper");
        builder.OpenElement(246, "table");
        builder.AddAttribute(247, "class", "data-table");

        builder.OpenElement(248, "thead");
        builder.OpenElement(249, "tr");
        builder.OpenElement(250, "th");
        builder.AddContent(251, L.T("common.host"));
        builder.CloseElement();
        builder.AddMarkupContent(252, "\n                        ");
        builder.OpenElement(253, "th");
        builder.AddContent(254, L.T("common.version"));
        builder.CloseElement();
        builder.AddMarkupContent(255, "\n                        ");
        builder.OpenElement(256, "th");
        builder.AddContent(257, L.T("java.distribution"));
        builder.CloseElement();
        builder.AddMarkupContent(258, "\n                        ");
        // The LTS header is a fixed markup string, not a localized element. Like the Oracle
        // header, it is centred to match its cells.
        builder.AddMarkupContent(259, "<th class=\"center\">LTS</th>\n                        ");
        builder.OpenElement(260, "th");
        builder.AddAttribute(261, "class", "center");
        builder.AddContent(262, L.T("java.oracle_col"));
        builder.CloseElement();
        builder.AddMarkupContent(263, "\n                        ");
        builder.OpenElement(264, "th");
        builder.AddContent(265, L.T("mw.license"));
        builder.CloseElement();
        builder.AddMarkupContent(266, "\n                        ");
        builder.OpenElement(267, "th");
        builder.AddContent(268, L.T("common.status"));
        builder.CloseElement();
        builder.AddMarkupContent(269, "\n                        ");
        builder.OpenElement(270, "th");
        builder.AddContent(271, L.T("java.remediation"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(272, "\n                ");

        builder.OpenElement(273, "tbody");
        // Rows that require a license come first: false sorts before true, so descending order
        // puts true on top. Within each group, rows are ordered by HostName with the default
        // string comparer. For hosts b needing a license, a free and c needing a license, the rows
        // come out b, c, a.
        foreach (var install in data.Installations.OrderByDescending(i => i.RequiresLicense).ThenBy(i => i.HostName))
        {
            builder.OpenElement(274, "tr");
            // Rows needing a license also get a faint amber tint, which is stronger on hover.
            builder.AddAttribute(275, "class", "table-row-hover " + (install.RequiresLicense ? "row-license-warn" : ""));

            builder.OpenElement(276, "td");
            builder.OpenElement(277, "div");
            builder.AddAttribute(278, "class", "host-cell");
            builder.AddMarkupContent(279, "<span class=\"host-icon\">🖥\uFE0F</span>\n                                    ");
            builder.OpenElement(280, "span");
            builder.AddAttribute(281, "class", "host-name");
            builder.AddContent(282, install.HostName);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(283, "\n                            ");

            builder.OpenElement(284, "td");
            builder.OpenElement(285, "div");
            builder.AddAttribute(286, "class", "ver-cell");
            builder.OpenElement(287, "span");
            builder.AddAttribute(288, "class", "ver-major");
            builder.AddContent(289, "Java ");
            // The major version and the full version string share one cell, one above the other.
            // MajorVersion is the same value the version badges group by.
            builder.AddContent(290, install.MajorVersion);
            builder.CloseElement();
            builder.AddMarkupContent(291, "\n                                    ");
            builder.OpenElement(292, "span");
            builder.AddAttribute(293, "class", "ver-full");
            builder.AddContent(294, install.JavaVersion);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(295, "\n                            ");

            builder.OpenElement(296, "td");
            builder.OpenElement(297, "span");
            builder.AddAttribute(298, "class", "dist-badge " + (install.IsOracleJava ? "dist-b-oracle" : "dist-b-free"));
            builder.AddContent(299, install.IsOracleJava ? "⚠\uFE0F" : "✅");
            builder.AddContent(300, " ");
            builder.AddContent(301, install.Distribution);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(302, "\n                            ");

            builder.OpenElement(303, "td");
            builder.AddAttribute(304, "class", "center");
            if (install.IsLTS)
                builder.AddMarkupContent(305, "<span class=\"lts-badge lts-yes\">LTS</span>");
            else
                builder.AddMarkupContent(306, "<span class=\"lts-badge lts-no\">—</span>");
            builder.CloseElement();
            builder.AddMarkupContent(307, "\n                            ");

            builder.OpenElement(308, "td");
            builder.AddAttribute(309, "class", "center");
            // The Oracle and license columns read two separate DTO flags. This code never derives
            // RequiresLicense from IsOracleJava, so each column shows exactly what the data says.
            if (install.IsOracleJava)
            {
                builder.OpenElement(310, "span");
                builder.AddAttribute(311, "class", "oracle-flag oracle-yes");
                builder.AddMarkupContent(312, "⚠\uFE0F ");
                builder.AddContent(313, L.T("common.yes"));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(314, "span");
                builder.AddAttribute(315, "class", "oracle-flag oracle-no");
                builder.AddMarkupContent(316, "✅ ");
                builder.AddContent(317, L.T("common.no"));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(318, "\n                            ");

            builder.OpenElement(319, "td");
            if (install.RequiresLicense)
            {
                builder.OpenElement(320, "span");
                builder.AddAttribute(321, "class", "license-req license-req-yes");
                builder.AddMarkupContent(322, "🔓 ");
                builder.AddContent(323, L.T("java.required"));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(324, "span");
                builder.AddAttribute(325, "class", "license-req license-req-no");
                builder.AddMarkupContent(326, "🔒 ");
                builder.AddContent(327, L.T("java.free"));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(328, "\n                            ");

            builder.OpenElement(329, "td");
            builder.OpenElement(330, "span");
            // The status text is lowercased into a class suffix, so Active and ACTIVE both get
            // status-tag-active. The stylesheet styles active, review and critical; any other
            // status keeps only the base tag style. ToLower uses the current culture.
            builder.AddAttribute(331, "class", "status-tag status-tag-" + install.Status.ToLower());
            builder.AddContent(332, install.Status);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(333, "\n                            ");

            builder.OpenElement(334, "td");
            // Null or empty advice shows a dim dash. Otherwise the full text goes into the title
            // attribute as a hover tooltip, and the visible text is capped at 60 characters. A
            // 75-character string shows its first 60 followed by an ellipsis, while one of exactly
            // 60 shows whole, with no ellipsis.
            var advice = install.RemediationAdvice;
            if (!string.IsNullOrEmpty(advice))
            {
                builder.OpenElement(335, "span");
                builder.AddAttribute(336, "class", "remediation-text");
                builder.AddAttribute(337, "title", advice);
                builder.AddMarkupContent(338, "\n                                        💡 ");
                builder.AddContent(339, advice.Substring(0, Math.Min(advice.Length, 60)));
                builder.AddContent(340, advice.Length > 60 ? "…" : "");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(341, "<span class=\"text-dim\">—</span>");
            }
            builder.CloseElement();

            // Closes the row. Every cell above opened and closed its own td, so the row is
            // balanced before the loop moves on.
            builder.CloseElement();
        }
        // Closes tbody. The three closes after it end the table, its scroll wrapper and the outer
        // card.
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Spinner markup inserted as raw HTML while _loading is true. The ring spins and the text
    /// pulses through the spin and pulse keyframes in PageStyles, so this markup relies on the
    /// style block emitted in the same render.
    /// </summary>
    private const string LoadingMarkup =
        "<div class=\"loading-state\"><div class=\"loader\"><div class=\"loader-ring\"></div>\n            <div class=\"loader-icon\">☕</div></div>\n        <p class=\"loading-text\">Scanning Java installations...</p></div>";

    /// <summary>
    /// Raw string literal holding the rules for every class name the page emits, sent as markup at
    /// the end of each render. The distribution bars depend on .dist-fill starting at width 0 and
    /// on the barFill keyframe reading --bar-w. The status-tag rules match the lowercased status
    /// values. Below 1024px wide, the summary grid drops from four columns to two and the middle
    /// row to a single column. Below 640px, the summary cards stack in one column.
    /// </summary>
    private const string PageStyles = """
        <style>
            /* ═══ Page Header ═══ */
            .fade-in { animation: fadeIn 0.4s ease; }
            @keyframes fadeIn { from { opacity: 0; transform: translateY(-8px); } to { opacity: 1; transform: translateY(0); } }
            .page-header { margin-bottom: 24px; }
            .page-header h2 { color: #fff; font-size: 22px; margin: 0 0 4px; display: flex; align-items: center; gap: 10px; }
            .page-icon { font-size: 20px; }
            .text-muted { color: #64748b; font-size: 13px; margin: 0; }

            /* ═══ Loading / Empty ═══ */
            .loading-state { display: flex; flex-direction: column; align-items: center; justify-content: center; min-height: 50vh; gap: 20px; }
            .loader { position: relative; width: 56px; height: 56px; }
            .loader-ring { position: absolute; inset: 0; border: 3px solid rgba(59,130,246,0.1); border-top-color: #3b82f6; border-radius: 50%; animation: spin 1s linear infinite; }
            .loader-icon { position: absolute; inset: 0; display: flex; align-items: center; justify-content: center; font-size: 20px; }
            .loading-text { color: #64748b; font-size: 14px; animation: pulse 1.5s ease-in-out infinite; }
            @keyframes spin { to { transform: rotate(360deg); } }
            @keyframes pulse { 0%,100% { opacity: 0.5; } 50% { opacity: 1; } }
            .empty-state { text-align: center; padding: 80px 40px; }
            .empty-icon { font-size: 48px; margin-bottom: 12px; }
            .empty-state h3 { color: #fff; margin: 0 0 8px; }

            /* ═══ Animations ═══ */
            .card-anim { animation: slideUp 0.5s ease both; }
            @keyframes slideUp { from { opacity: 0; transform: translateY(20px); } to { opacity: 1; transform: translateY(0); } }

            /* ═══ Summary Cards ═══ */
            .summary-grid { display: grid; grid-template-columns: repeat(4, 1fr); gap: 16px; margin-bottom: 16px; }
            .summary-card {
                background: rgba(255,255,255,0.03); border: 1px solid rgba(255,255,255,0.06);
                border-radius: 14px; padding: 20px;
                display: flex; align-items: center; gap: 14px;
                transition: all 0.3s ease;
            }
            .summary-card:hover { background: rgba(255,255,255,0.05); transform: translateY(-2px); box-shadow: 0 8px 24px rgba(0,0,0,0.3); }
            .sc-border-warn { border-color: rgba(245,158,11,0.25); }
            .sc-border-danger { border-color: rgba(239,68,68,0.25); }

            .sc-icon-wrap { width: 42px; height: 42px; border-radius: 12px; display: flex; align-items: center; justify-content: center; font-size: 18px; flex-shrink: 0; }
            .sc-icon-blue { background: rgba(59,130,246,0.12); }
            .sc-icon-green { background: rgba(34,197,94,0.12); }
            .sc-icon-amber { background: rgba(245,158,11,0.12); }
            .sc-icon-red { background: rgba(239,68,68,0.12); }
            .sc-icon-slate { background: rgba(100,116,139,0.12); }

            .sc-body { flex: 1; min-width: 0; }
            .sc-value { color: #fff; font-size: 24px; font-weight: 700; }
            .sc-currency { font-size: 14px; color: #94a3b8; }
            .sc-good { color: #86efac; }
            .sc-warn { color: #fcd34d; }
            .sc-danger { color: #fca5a5; }
            .sc-label { color: #64748b; font-size: 11px; text-transform: uppercase; letter-spacing: 0.5px; margin-top: 2px; }
            .sc-pct { font-size: 10px; font-weight: 700; padding: 3px 8px; border-radius: 6px; flex-shrink: 0; }
            .sc-pct-warn { background: rgba(245,158,11,0.12); color: #fcd34d; }
            .sc-pct-danger { background: rgba(239,68,68,0.12); color: #fca5a5; }

            /* ═══ Mid Grid ═══ */
            .mid-grid { display: grid; grid-template-columns: 1fr 1fr; gap: 16px; margin-bottom: 16px; }
            .card { background: rgba(255,255,255,0.03); border: 1px solid rgba(255,255,255,0.06); border-radius: 14px; overflow: hidden; }
            .mid-card, .table-card { padding: 0; }
            .card-header { display: flex; justify-content: space-between; align-items: center; padding: 20px 24px 16px; }
            .card-header h3 { color: #fff; font-size: 15px; margin: 0; display: flex; align-items: center; gap: 8px; }
            .card-hdr-icon { font-size: 16px; }
            .card-badge { background: rgba(59,130,246,0.1); color: #93c5fd; padding: 3px 10px; border-radius: 12px; font-size: 11px; font-weight: 600; }

            /* ═══ Distribution List ═══ */
            .dist-list { padding: 0 24px 24px; display: flex; flex-direction: column; gap: 14px; }
            .dist-row { display: flex; align-items: center; gap: 12px; }
            .dist-info { display: flex; align-items: center; gap: 10px; min-width: 160px; }
            .dist-icon { width: 28px; height: 28px; border-radius: 8px; display: flex; align-items: center; justify-content: center; font-size: 13px; flex-shrink: 0; }
            .dist-icon-warn { background: rgba(245,158,11,0.12); }
            .dist-icon-ok { background: rgba(34,197,94,0.12); }
            .dist-name { color: #e2e8f0; font-size: 13px; font-weight: 600; }
            .dist-sub { color: #475569; font-size: 10px; }
            .dist-bar-area { flex: 1; }
            .dist-bar { height: 8px; background: rgba(255,255,255,0.04); border-radius: 4px; overflow: hidden; }
            .dist-fill { height: 100%; border-radius: 4px; width: 0; }
            .bar-anim { animation: barFill 1s ease-out 0.5s forwards; }
            @keyframes barFill { to { width: var(--bar-w); } }
            .dist-fill-warn { background: linear-gradient(90deg, #f59e0b, #d97706); }
            .dist-fill-ok { background: linear-gradient(90deg, #22c55e, #16a34a); }
            .dist-count { text-align: end; min-width: 50px; }
            .dist-num { color: #fff; font-size: 15px; font-weight: 700; }
            .dist-pct { color: #64748b; font-size: 11px; margin-left: 4px; }

            /* ═══ Risk Visual ═══ */
            .risk-visual { padding: 0 24px 24px; display: flex; flex-direction: column; gap: 18px; }
            .rv-section { display: flex; flex-direction: column; gap: 6px; }
            .rv-label { color: #94a3b8; font-size: 11px; font-weight: 600; text-transform: uppercase; letter-spacing: 0.5px; }
            .rv-bar { display: flex; height: 12px; border-radius: 6px; overflow: hidden; background: rgba(255,255,255,0.04); }
            .rv-seg { transition: width 0.8s ease; }
            .rv-oracle { background: linear-gradient(90deg, #f59e0b, #d97706); }
            .rv-free { background: linear-gradient(90deg, #22c55e, #16a34a); }
            .rv-lts { background: linear-gradient(90deg, #3b82f6, #2563eb); }
            .rv-nonlts { background: linear-gradient(90deg, #64748b, #475569); }
            .rv-legend { display: flex; gap: 16px; }
            .rv-leg { color: #64748b; font-size: 11px; display: flex; align-items: center; gap: 5px; }
            .rv-dot { width: 7px; height: 7px; border-radius: 50%; }
            .rv-dot-oracle { background: #f59e0b; }
            .rv-dot-free { background: #22c55e; }
            .rv-dot-lts { background: #3b82f6; }
            .rv-dot-nonlts { background: #64748b; }

            .rv-versions { display: flex; flex-wrap: wrap; gap: 8px; }
            .rv-ver-badge {
                background: rgba(255,255,255,0.03); border: 1px solid rgba(255,255,255,0.06);
                border-radius: 8px; padding: 8px 12px;
                display: flex; flex-direction: column; align-items: center; gap: 2px;
            }
            .rv-ver-name { color: #94a3b8; font-size: 11px; font-weight: 600; }
            .rv-ver-count { color: #fff; font-size: 18px; font-weight: 700; }

            /* ═══ Alert Banner ═══ */
            .alert-banner {
                display: flex; align-items: center; gap: 16px;
                background: rgba(245,158,11,0.06); border: 1px solid rgba(245,158,11,0.2);
                border-radius: 14px; padding: 18px 22px; margin-bottom: 16px;
            }
            .alert-banner-icon { font-size: 24px; flex-shrink: 0; }
            .alert-banner-body { flex: 1; }
            .alert-banner-title { color: #fcd34d; font-size: 14px; font-weight: 700; margin-bottom: 2px; }
            .alert-banner-msg { color: #94a3b8; font-size: 13px; line-height: 1.4; }
            .alert-banner-cost { text-align: end; flex-shrink: 0; }
            .abc-label { color: #64748b; font-size: 10px; text-transform: uppercase; letter-spacing: 0.5px; }
            .abc-value { color: #fca5a5; font-size: 20px; font-weight: 800; font-family: 'Consolas', monospace; }
            .abc-yr { font-size: 12px; color: #64748b; }

            /* ═══ Table ═══ */
            .table-wrapper { overflow-x: auto; }
            .data-table { width: 100%; border-collapse: collapse; font-size: 13px; }
            .data-table thead th {
                color: #64748b; font-size: 11px; font-weight: 600;
                text-transform: uppercase; letter-spacing: 0.5px;
                padding: 0 14px 14px; text-align: start;
                border-bottom: 1px solid rgba(255,255,255,0.06);
                white-space: nowrap;
            }
            .data-table thead th.center { text-align: center; }
            .data-table tbody td {
                padding: 13px 14px; color: #e2e8f0;
                border-bottom: 1px solid rgba(255,255,255,0.03);
                white-space: nowrap;
            }
            .table-row-hover { transition: background 0.2s; }
            .table-row-hover:hover { background: rgba(255,255,255,0.03); }
            .row-license-warn { background: rgba(245,158,11,0.02); }
            .row-license-warn:hover { background: rgba(245,158,11,0.05); }
            .center { text-align: center; }
            .text-dim { color: #334155; }

            /* ═══ Table Cells ═══ */
            .host-cell { display: flex; align-items: center; gap: 8px; }
            .host-icon { font-size: 14px; opacity: 0.6; }
            .host-name { color: #fff; font-weight: 600; }

            .ver-cell { display: flex; flex-direction: column; }
            .ver-major { color: #e2e8f0; font-weight: 600; font-size: 13px; }
            .ver-full { color: #475569; font-size: 10px; font-family: 'Consolas', monospace; }

            .dist-badge { font-size: 11px; font-weight: 600; padding: 3px 10px; border-radius: 6px; display: inline-flex; align-items: center; gap: 5px; }
            .dist-b-oracle { background: rgba(245,158,11,0.1); color: #fcd34d; }
            .dist-b-free { background: rgba(34,197,94,0.1); color: #86efac; }

            .lts-badge { font-size: 10px; font-weight: 700; padding: 2px 8px; border-radius: 4px; }
            .lts-yes { background: rgba(59,130,246,0.12); color: #93c5fd; }
            .lts-no { color: #334155; }

            .oracle-flag { font-size: 11px; font-weight: 600; }
            .oracle-yes { color: #fcd34d; }
            .oracle-no { color: #86efac; }

            .license-req { font-size: 11px; font-weight: 600; padding: 3px 10px; border-radius: 6px; }
            .license-req-yes { background: rgba(239,68,68,0.1); color: #fca5a5; }
            .license-req-no { background: rgba(34,197,94,0.1); color: #86efac; }

            .status-tag { font-size: 10px; font-weight: 600; padding: 3px 10px; border-radius: 6px; text-transform: uppercase; letter-spacing: 0.3px; }
            .status-tag-active { background: rgba(34,197,94,0.12); color: #86efac; }
            .status-tag-review { background: rgba(245,158,11,0.12); color: #fcd34d; }
            .status-tag-critical { background: rgba(239,68,68,0.12); color: #fca5a5; }

            .remediation-text { color: #64748b; font-size: 11px; max-width: 220px; display: inline-block; overflow: hidden; text-overflow: ellipsis; }

            /* ═══ Responsive ═══ */
            @media (max-width: 1024px) {
                .summary-grid { grid-template-columns: repeat(2, 1fr); }
                .mid-grid { grid-template-columns: 1fr; }
            }
            @media (max-width: 640px) { .summary-grid { grid-template-columns: 1fr; } }
        </style>
        """;
}
