/*
 * Renders a page that loads one middleware summary from the local API service and shows it as
 * summary cards, a per-product breakdown, a status overview with the largest exposures, and a
 * table of instances. OnInitializedAsync fills _data and then clears _loading. BuildRenderTree
 * reads only those two fields to choose between a loading view, an empty view and the full view,
 * so the page draws once before the load finishes and again after it. The private helpers turn
 * amounts, product names, license types and timestamps into display text, CSS classes and colors.
 * A style block for all the class names used here is written at the end of every render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using LordaVan.Dashboard.Services;

namespace LordaVan.Dashboard.Pages;

[Route("/middleware")]
public class Middleware : ComponentBase
{
    /// <summary>
    /// Set by dependency injection before any lifecycle method runs, which is why it starts as
    /// default!. L.T turns a key into display text for the page title, headings and table headers.
    /// </summary>
    [Inject] private LocalizationService L { get; set; } = default!;
    /// <summary>
    /// Source of the single summary fetched in OnInitializedAsync. It is not called again anywhere
    /// in this class, so the page shows a snapshot taken at initialization.
    /// </summary>
    [Inject] private LordaVanLocalService Api { get; set; } = default!;

    /// <summary>
    /// Null before the load completes, and stays null if the load throws. Both cases send
    /// BuildRenderTree to the empty-state branch once _loading is false.
    /// </summary>
    private MiddlewareSummaryDto? _data;
    /// <summary>
    /// Starts true so the first render, which can happen while OnInitializedAsync is still awaiting
    /// the API, shows the loader instead of treating the missing data as empty.
    /// </summary>
    private bool _loading = true;

    /// <summary>
    /// Builds the markup by hand with a RenderTreeBuilder. Each sequence number is a constant tied
    /// to its position in the code, so the diffing algorithm can match frames between renders.
    /// Inside the loops the same numbers repeat on every iteration, which is the expected pattern
    /// for generated render code. Every OpenElement or OpenComponent needs its matching Close call
    /// in the same branch, or the tree nesting breaks. The three-way if below picks exactly one
    /// body, and the style block is always added after it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The PageTitle component sets the document title from its ChildContent fragment. The
        // fragment combines fixed text with the localized navigation label.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, "LordaVan - ");
            title.AddContent(3, L.T("nav.middleware"));
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\n\n");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "page-header fade-in");
        builder.OpenElement(7, "h2");
        builder.AddMarkupContent(8, "<span class=\"page-icon\">🔧</span> ");
        builder.AddContent(9, L.T("mw.title"));
        builder.CloseElement();
        builder.AddMarkupContent(10, "\n    ");
        builder.OpenElement(11, "p");
        builder.AddAttribute(12, "class", "text-muted");
        builder.AddContent(13, L.T("mw.subtitle"));
        builder.CloseElement();
        builder.CloseElement();

        // Loading takes priority over everything else, so a stale or null _data is never drawn
        // while the fetch is still running.
        if (_loading)
        {
            builder.AddMarkupContent(14, "<div class=\"loading-state\"><div class=\"loader\"><div class=\"loader-ring\"></div>\n            <div class=\"loader-icon\">🔧</div></div>\n        <p class=\"loading-text\">Scanning middleware...</p></div>");
        }
        else if (_data == null || !_data.Instances.Any())
        {
            // Chosen both when the fetch failed (the catch sets _data to null) and when it
            // succeeded with no instances. The empty check uses Instances.Any(), not
            // TotalInstances, so this branch follows the list that is actually present.
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "empty-state");
            builder.AddMarkupContent(17, "<div class=\"empty-icon\">🔧</div>\n        ");
            builder.OpenElement(18, "h3");
            builder.AddContent(19, L.T("mw.no_middleware"));
            builder.CloseElement();
            builder.AddMarkupContent(20, "\n        ");
            builder.OpenElement(21, "p");
            builder.AddAttribute(22, "class", "text-muted");
            builder.AddContent(23, L.T("mw.empty_desc"));
            builder.CloseElement();
            builder.AddMarkupContent(24, "\n        ");
            builder.OpenElement(25, "p");
            builder.AddAttribute(26, "class", "text-muted");
            builder.AddAttribute(27, "style", "font-size: 12px; margin-top: 8px;");
            builder.AddContent(28, L.T("mw.detected_note"));
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // Summary cards
            builder.OpenElement(29, "div");
            // Four cards: the total count, the WebLogicCount share, the combined FormsCount plus
            // SoaCount, and the total exposure. The style values 0s, 0.08s, 0.16s and 0.24s
            // stagger the card-anim slide-up so the cards appear one after another.
            builder.AddAttribute(30, "class", "summary-grid");

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "summary-card card-anim");
            builder.AddAttribute(33, "style", "animation-delay: 0s;");
            builder.AddMarkupContent(34, "<div class=\"sc-icon-wrap sc-icon-blue\"><span>🔧</span></div>\n            ");
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "sc-body");
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "sc-value");
            // Shows TotalInstances as reported by the service rather than counting Instances. That
            // same number is also the denominator for every percentage on the page.
            builder.AddContent(39, _data.TotalInstances);
            builder.CloseElement();
            builder.AddMarkupContent(40, "\n                ");
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "sc-label");
            builder.AddContent(43, L.T("mw.total_instances"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(44, "\n        ");

            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "summary-card card-anim");
            builder.AddAttribute(47, "style", "animation-delay: 0.08s;");
            builder.AddMarkupContent(48, "<div class=\"sc-icon-wrap sc-icon-purple\"><span>🌐</span></div>\n            ");
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "sc-body");
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "sc-value");
            builder.AddContent(53, _data.WebLogicCount);
            builder.CloseElement();
            builder.AddMarkupContent(54, "\n                ");
            builder.AddMarkupContent(55, "<div class=\"sc-label\">WebLogic</div>");
            builder.CloseElement();
            // Skips the percentage badge when the total is zero, so the division below never
            // divides by zero. The span is added only in this case, and its sequence numbers 56 to
            // 59 simply drop out of the tree when it is absent.
            if (_data.TotalInstances > 0)
            {
                builder.OpenElement(56, "span");
                builder.AddAttribute(57, "class", "sc-pct");
                // Multiplying by 100d forces floating-point division before the cast truncates.
                // For example, 4 of 6 instances gives 66.67, shown as 66%.
                builder.AddContent(58, (int)(_data.WebLogicCount * 100d / _data.TotalInstances));
                builder.AddContent(59, "%");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(60, "\n        ");

            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "summary-card card-anim");
            builder.AddAttribute(63, "style", "animation-delay: 0.16s;");
            builder.AddMarkupContent(64, "<div class=\"sc-icon-wrap sc-icon-cyan\"><span>📋</span></div>\n            ");
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "sc-body");
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "sc-value");
            // This card has no percentage badge. It shows only the sum of the two counts, for
            // example 3 Forms plus 2 SOA shows 5.
            builder.AddContent(69, _data.FormsCount + _data.SoaCount);
            builder.CloseElement();
            builder.AddMarkupContent(70, "\n                ");
            builder.AddMarkupContent(71, "<div class=\"sc-label\">Forms + SOA</div>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(72, "\n        ");

            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "summary-card card-anim sc-border-danger");
            builder.AddAttribute(75, "style", "animation-delay: 0.24s;");
            builder.AddMarkupContent(76, "<div class=\"sc-icon-wrap sc-icon-red\"><span>💰</span></div>\n            ");
            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "sc-body");
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "sc-value sc-danger");
            builder.AddMarkupContent(81, "<span class=\"sc-currency\">$</span>");
            // The dollar sign is a separate markup span, so FormatMoney returns only the scaled
            // number. For example, 2,400,000 is shown as $ followed by 2.4M.
            builder.AddContent(82, FormatMoney(_data.TotalExposureUSD));
            builder.CloseElement();
            builder.AddMarkupContent(83, "\n                ");
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "sc-label");
            builder.AddContent(86, L.T("mw.exposure"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Product breakdown and status overview
            builder.OpenElement(87, "div");
            // Two side-by-side cards. The left card groups instances by product name; the right
            // card groups them by status and then lists up to three of the largest exposures.
            builder.AddAttribute(88, "class", "mid-grid");

            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "card mid-card card-anim");
            builder.AddAttribute(91, "style", "animation-delay: 0.3s;");
            builder.AddMarkupContent(92, "<div class=\"card-header\"><h3><span class=\"card-hdr-icon\">📊</span> Product Breakdown</h3></div>\n            ");
            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "breakdown-list");
            // Groups on the exact ProductName string, so names that differ only in case or spacing
            // form separate rows. OrderByDescending is a stable sort, so groups with equal counts
            // keep the order in which their first instance appears in Instances.
            var productGroups = _data.Instances
                .GroupBy(i => i.ProductName)
                .OrderByDescending(g => g.Count());
            foreach (var group in productGroups)
            {
                var count = group.Count();
                // The percentage is relative to TotalInstances, not to the number of items in
                // Instances, and it is truncated. For example, 3 of 7 gives 42.86, shown as 42%,
                // so the rows can add up to less than 100.
                var pct = (int)(count * 100d / _data.TotalInstances);
                builder.OpenElement(95, "div");
                builder.AddAttribute(96, "class", "bd-row");
                builder.OpenElement(97, "div");
                builder.AddAttribute(98, "class", "bd-info");
                builder.OpenElement(99, "span");
                builder.AddAttribute(100, "class", "bd-icon");
                // The icon background is a translucent version of the product color. GetProductBg
                // turns the hex value from GetProductColor into an rgba string at 0.12 opacity.
                builder.AddAttribute(101, "style", "background: " + GetProductBg(group.Key) + ";");
                builder.AddContent(102, GetProductEmoji(group.Key));
                builder.CloseElement();
                builder.AddMarkupContent(103, "\n                            ");
                builder.OpenElement(104, "span");
                builder.AddAttribute(105, "class", "bd-name");
                builder.AddContent(106, group.Key);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(107, "\n                        ");
                builder.OpenElement(108, "div");
                builder.AddAttribute(109, "class", "bd-bar-area");
                builder.OpenElement(110, "div");
                builder.AddAttribute(111, "class", "bd-bar");
                builder.OpenElement(112, "div");
                builder.AddAttribute(113, "class", "bd-fill bar-anim");
                // Sets the CSS custom property --bar-w, which the barFill keyframe animates
                // toward. The bd-fill element starts at width 0 and grows to this percentage after
                // a 0.5s delay.
                builder.AddAttribute(114, "style", "--bar-w: " + pct + "%; background: " + GetProductColor(group.Key) + ";");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(115, "\n                        ");
                builder.OpenElement(116, "div");
                builder.AddAttribute(117, "class", "bd-count");
                builder.OpenElement(118, "span");
                builder.AddAttribute(119, "class", "bd-num");
                builder.AddContent(120, count);
                builder.CloseElement();
                builder.AddMarkupContent(121, "\n                            ");
                builder.OpenElement(122, "span");
                builder.AddAttribute(123, "class", "bd-pct");
                builder.AddContent(124, pct);
                builder.AddContent(125, "%");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(126, "\n\n        \n        ");

            builder.OpenElement(127, "div");
            builder.AddAttribute(128, "class", "card mid-card card-anim");
            builder.AddAttribute(129, "style", "animation-delay: 0.36s;");
            builder.AddMarkupContent(130, "<div class=\"card-header\"><h3><span class=\"card-hdr-icon\">📡</span> Status Overview</h3></div>\n            ");
            builder.OpenElement(131, "div");
            builder.AddAttribute(132, "class", "status-overview");
            var statusGroups = _data.Instances
                .GroupBy(i => i.Status)
                .OrderByDescending(g => g.Count());
            foreach (var group in statusGroups)
            {
                // The status is lowercased so it matches the class names in the style block. For
                // example, "Running" becomes so-card-running and so-dot-running. A status without
                // a matching class gets a dot with no background color.
                var statusKey = group.Key.ToLower();
                builder.OpenElement(133, "div");
                builder.AddAttribute(134, "class", "so-card so-card-" + statusKey);
                builder.OpenElement(135, "div");
                builder.AddAttribute(136, "class", "so-dot so-dot-" + statusKey);
                builder.CloseElement();
                builder.AddMarkupContent(137, "\n                        ");
                builder.OpenElement(138, "div");
                builder.AddAttribute(139, "class", "so-num");
                builder.AddContent(140, group.Count());
                builder.CloseElement();
                builder.AddMarkupContent(141, "\n                        ");
                builder.OpenElement(142, "div");
                builder.AddAttribute(143, "class", "so-label");
                builder.AddContent(144, group.Key);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.AddMarkupContent(145, "<div class=\"so-divider\"></div>\n\n                ");
            builder.OpenElement(146, "div");
            builder.AddAttribute(147, "class", "so-exposure");
            builder.AddMarkupContent(148, "<div class=\"so-exp-label\">Top Exposure</div>");
            // Keeps only instances that have an exposure value, sorts them largest first, and
            // takes at most three. If fewer than three have a value, fewer rows appear, and none
            // appear if no instance has one. A value of zero still counts as present here, unlike
            // the table's hasExposure test.
            var topExposures = _data.Instances
                .Where(i => i.EstimatedExposureUSD.HasValue)
                .OrderByDescending(i => i.EstimatedExposureUSD)
                .Take(3);
            foreach (var inst in topExposures)
            {
                builder.OpenElement(149, "div");
                builder.AddAttribute(150, "class", "so-exp-row");
                builder.OpenElement(151, "span");
                builder.AddAttribute(152, "class", "so-exp-name");
                builder.AddContent(153, inst.ProductName);
                builder.CloseElement();
                builder.AddMarkupContent(154, "\n                            ");
                builder.OpenElement(155, "span");
                builder.AddAttribute(156, "class", "so-exp-val");
                builder.AddContent(157, "$");
                // The HasValue filter above ensures Value exists for every item in this loop.
                builder.AddContent(158, FormatMoney(inst.EstimatedExposureUSD!.Value));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Instances table
            builder.OpenElement(159, "div");
            // One row per instance, with localized column headers and a badge showing
            // TotalInstances.
            builder.AddAttribute(160, "class", "card table-card card-anim");
            builder.AddAttribute(161, "style", "animation-delay: 0.42s;");
            builder.OpenElement(162, "div");
            builder.AddAttribute(163, "class", "card-header");
            builder.AddMarkupContent(164, "<h3><span class=\"card-hdr-icon\">🗄\uFE0F</span> Middleware Instances</h3>\n            ");
            builder.OpenElement(165, "span");
            builder.AddAttribute(166, "class", "card-badge");
            builder.AddContent(167, _data.TotalInstances);
            builder.AddContent(168, " instances");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(169, "\n        ");
            builder.OpenElement(170, "div");
            builder.AddAttribute(171, "class", "table-wrapper");
            builder.OpenElement(172, "table");
            builder.AddAttribute(173, "class", "data-table");

            builder.OpenElement(174, "thead");
            builder.OpenElement(175, "tr");
            builder.OpenElement(176, "th");
            builder.AddContent(177, L.T("mw.product"));
            builder.CloseElement();
            builder.AddMarkupContent(178, "\n                        ");
            builder.OpenElement(179, "th");
            builder.AddContent(180, L.T("common.version"));
            builder.CloseElement();
            builder.AddMarkupContent(181, "\n                        ");
            builder.OpenElement(182, "th");
            builder.AddContent(183, L.T("common.host"));
            builder.CloseElement();
            builder.AddMarkupContent(184, "\n                        ");
            builder.OpenElement(185, "th");
            builder.AddAttribute(186, "class", "center");
            builder.AddContent(187, L.T("mw.port"));
            builder.CloseElement();
            builder.AddMarkupContent(188, "\n                        ");
            builder.OpenElement(189, "th");
            builder.AddContent(190, L.T("common.status"));
            builder.CloseElement();
            builder.AddMarkupContent(191, "\n                        ");
            builder.OpenElement(192, "th");
            builder.AddContent(193, L.T("mw.license"));
            builder.CloseElement();
            builder.AddMarkupContent(194, "\n                        ");
            builder.OpenElement(195, "th");
            builder.AddContent(196, L.T("common.exposure"));
            builder.CloseElement();
            builder.AddMarkupContent(197, "\n                        ");
            builder.OpenElement(198, "th");
            builder.AddContent(199, L.T("mw.discovered"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(200, "\n                ");

            builder.OpenElement(201, "tbody");
            // GetValueOrDefault sorts a null exposure as 0, so instances without a value fall
            // among the zero-exposure rows at the bottom. Any negative amounts would sort below
            // them.
            foreach (var inst in _data.Instances.OrderByDescending(i => i.EstimatedExposureUSD.GetValueOrDefault()))
            {
                // The lifted comparison is false when the value is null. So both null and zero
                // count as no exposure, get the dash cell and skip the row-exposure highlight
                // class.
                var hasExposure = inst.EstimatedExposureUSD > 0;
                builder.OpenElement(202, "tr");
                // When hasExposure is false this leaves a trailing space in the class string,
                // which the browser ignores.
                builder.AddAttribute(203, "class", "table-row-hover " + (hasExposure ? "row-exposure" : ""));

                builder.OpenElement(204, "td");
                builder.OpenElement(205, "div");
                builder.AddAttribute(206, "class", "product-cell");
                builder.OpenElement(207, "span");
                builder.AddAttribute(208, "class", "product-icon");
                builder.AddAttribute(209, "style", "background: " + GetProductBg(inst.ProductName) + ";");
                builder.AddContent(210, GetProductEmoji(inst.ProductName));
                builder.CloseElement();
                builder.AddMarkupContent(211, "\n                                    ");
                builder.OpenElement(212, "span");
                builder.AddAttribute(213, "class", "product-name");
                builder.AddContent(214, inst.ProductName);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(215, "\n                            ");

                builder.OpenElement(216, "td");
                builder.OpenElement(217, "span");
                builder.AddAttribute(218, "class", "ver-badge");
                builder.AddContent(219, inst.Version);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(220, "\n                            ");

                builder.OpenElement(221, "td");
                builder.OpenElement(222, "div");
                builder.AddAttribute(223, "class", "host-cell");
                builder.AddMarkupContent(224, "<span class=\"host-icon\">🖥\uFE0F</span>\n                                    ");
                builder.OpenElement(225, "span");
                builder.AddAttribute(226, "class", "host-name");
                builder.AddContent(227, inst.HostName);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(228, "\n                            ");

                builder.OpenElement(229, "td");
                builder.AddAttribute(230, "class", "center");
                // Port is nullable. A missing port shows a dim dash so the column stays aligned,
                // and a present one is shown with a leading colon, for example :7001.
                if (inst.Port.HasValue)
                {
                    builder.OpenElement(231, "span");
                    builder.AddAttribute(232, "class", "port-badge");
                    builder.AddContent(233, ":");
                    builder.AddContent(234, inst.Port);
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(235, "<span class=\"text-dim\">—</span>");
                }
                builder.CloseElement();
                builder.AddMarkupContent(236, "\n                            ");

                builder.OpenElement(237, "td");
                builder.OpenElement(238, "span");
                // Uses the same lowercasing rule as the status overview, with the status-dot-
                // prefix, so colors match between the two sections.
                builder.AddAttribute(239, "class", "status-dot status-dot-" + inst.Status.ToLower());
                builder.CloseElement();
                builder.AddMarkupContent(240, "\n                                ");
                builder.OpenElement(241, "span");
                builder.AddAttribute(242, "class", "status-text");
                builder.AddContent(243, inst.Status);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(244, "\n                            ");

                builder.OpenElement(245, "td");
                // A null license shows a dash. Any non-null text is shown as is, with its badge
                // color chosen by GetLicenseClass.
                if (inst.LicenseType != null)
                {
                    builder.OpenElement(246, "span");
                    builder.AddAttribute(247, "class", "license-badge " + GetLicenseClass(inst.LicenseType));
                    builder.AddContent(248, inst.LicenseType);
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(249, "<span class=\"text-dim\">—</span>");
                }
                builder.CloseElement();
                builder.AddMarkupContent(250, "\n                            ");

                builder.OpenElement(251, "td");
                if (hasExposure)
                {
                    builder.OpenElement(252, "span");
                    builder.AddAttribute(253, "class", "exposure-val");
                    builder.AddContent(254, "$");
                    // hasExposure can only be true when EstimatedExposureUSD has a value, so Value
                    // is present here.
                    builder.AddContent(255, FormatMoney(inst.EstimatedExposureUSD!.Value));
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(256, "<span class=\"text-dim\">—</span>");
                }
                builder.CloseElement();
                builder.AddMarkupContent(257, "\n                            ");

                builder.OpenElement(258, "td");
                builder.OpenElement(259, "div");
                builder.AddAttribute(260, "class", "disc-cell");
                builder.OpenElement(261, "span");
                builder.AddAttribute(262, "class", "disc-date");
                // The format string uses the current culture for month names, for example "Mar 05,
                // 2024" under English. GetTimeAgo adds a relative age beneath the date.
                builder.AddContent(263, inst.DiscoveredAt.ToString("MMM dd, yyyy"));
                builder.CloseElement();
                builder.AddMarkupContent(264, "\n                                    ");
                builder.OpenElement(265, "span");
                builder.AddAttribute(266, "class", "disc-ago");
                builder.AddContent(267, GetTimeAgo(inst.DiscoveredAt));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Written at the end of every render, including the loading and empty states, so the
        // classes used by all three branches are always styled. The media queries reduce the
        // summary grid from four columns to two at 1024px and to one at 640px, and stack the mid
        // grid at 1024px.
        builder.AddMarkupContent(268, "<style>\n    /* ═══ Page Header ═══ */\n    .fade-in { animation: fadeIn 0.4s ease; }\n    @keyframes fadeIn { from { opacity: 0; transform: translateY(-8px); } to { opacity: 1; transform: translateY(0); } }\n    .page-header { margin-bottom: 24px; }\n    .page-header h2 { color: #fff; font-size: 22px; margin: 0 0 4px; display: flex; align-items: center; gap: 10px; }\n    .page-icon { font-size: 20px; }\n    .text-muted { color: #64748b; font-size: 13px; margin: 0; }\n\n    /* ═══ Loading / Empty ═══ */\n    .loading-state { display: flex; flex-direction: column; align-items: center; justify-content: center; min-height: 50vh; gap: 20px; }\n    .loader { position: relative; width: 56px; height: 56px; }\n    .loader-ring { position: absolute; inset: 0; border: 3px solid rgba(59,130,246,0.1); border-top-color: #3b82f6; border-radius: 50%; animation: spin 1s linear infinite; }\n    .loader-icon { position: absolute; inset: 0; display: flex; align-items: center; justify-content: center; font-size: 20px; }\n    .loading-text { color: #64748b; font-size: 14px; animation: pulse 1.5s ease-in-out infinite; }\n    @keyframes spin { to { transform: rotate(360deg); } }\n    @keyframes pulse { 0%,100% { opacity: 0.5; } 50% { opacity: 1; } }\n    .empty-state { text-align: center; padding: 80px 40px; }\n    .empty-icon { font-size: 48px; margin-bottom: 12px; }\n    .empty-state h3 { color: #fff; margin: 0 0 8px; }\n\n    /* ═══ Animations ═══ */\n    .card-anim { animation: slideUp 0.5s ease both; }\n    @keyframes slideUp { from { opacity: 0; transform: translateY(20px); } to { opacity: 1; transform: translateY(0); } }\n\n    /* ═══ Summary Cards ═══ */\n    .summary-grid { display: grid; grid-template-columns: repeat(4, 1fr); gap: 16px; margin-bottom: 16px; }\n    .summary-card {\n        background: rgba(255,255,255,0.03); border: 1px solid rgba(255,255,255,0.06);\n        border-radius: 14px; padding: 20px;\n        display: flex; align-items: center; gap: 14px; transition: all 0.3s;\n    }\n    .summary-card:hover { background: rgba(255,255,255,0.05); transform: translateY(-2px); box-shadow: 0 8px 24px rgba(0,0,0,0.3); }\n    .sc-border-danger { border-color: rgba(239,68,68,0.25); }\n\n    .sc-icon-wrap { width: 42px; height: 42px; border-radius: 12px; display: flex; align-items: center; justify-content: center; font-size: 18px; flex-shrink: 0; }\n    .sc-icon-blue { background: rgba(59,130,246,0.12); }\n    .sc-icon-purple { background: rgba(139,92,246,0.12); }\n    .sc-icon-cyan { background: rgba(6,182,212,0.12); }\n    .sc-icon-red { background: rgba(239,68,68,0.12); }\n\n    .sc-body { flex: 1; min-width: 0; }\n    .sc-value { color: #fff; font-size: 24px; font-weight: 700; }\n    .sc-currency { font-size: 14px; color: #94a3b8; }\n    .sc-danger { color: #fca5a5; }\n    .sc-label { color: #64748b; font-size: 11px; text-transform: uppercase; letter-spacing: 0.5px; margin-top: 2px; }\n    .sc-pct { font-size: 10px; font-weight: 700; padding: 3px 8px; border-radius: 6px; flex-shrink: 0; background: rgba(139,92,246,0.12); color: #c4b5fd; }\n\n    /* ═══ Mid Grid ═══ */\n    .mid-grid { display: grid; grid-template-columns: 1fr 1fr; gap: 16px; margin-bottom: 16px; }\n    .card { background: rgba(255,255,255,0.03); border: 1px solid rgba(255,255,255,0.06); border-radius: 14px; overflow: hidden; }\n    .mid-card, .table-card { padding: 0; }\n    .card-header { display: flex; justify-content: space-between; align-items: center; padding: 20px 24px 16px; }\n    .card-header h3 { color: #fff; font-size: 15px; margin: 0; display: flex; align-items: center; gap: 8px; }\n    .card-hdr-icon { font-size: 16px; }\n    .card-badge { background: rgba(59,130,246,0.1); color: #93c5fd; padding: 3px 10px; border-radius: 12px; font-size: 11px; font-weight: 600; }\n\n    /* ═══ Breakdown List ═══ */\n    .breakdown-list { padding: 0 24px 24px; display: flex; flex-direction: column; gap: 14px; }\n    .bd-row { display: flex; align-items: center; gap: 12px; }\n    .bd-info { display: flex; align-items: center; gap: 8px; min-width: 130px; }\n    .bd-icon { width: 28px; height: 28px; border-radius: 8px; display: flex; align-items: center; justify-content: center; font-size: 13px; flex-shrink: 0; }\n    .bd-name { color: #e2e8f0; font-size: 13px; font-weight: 600; }\n    .bd-bar-area { flex: 1; }\n    .bd-bar { height: 8px; background: rgba(255,255,255,0.04); border-radius: 4px; overflow: hidden; }\n    .bd-fill { height: 100%; border-radius: 4px; width: 0; }\n    .bar-anim { animation: barFill 1s ease-out 0.5s forwards; }\n    @keyframes barFill { to { width: var(--bar-w); } }\n    .bd-count { text-align: end; min-width: 50px; }\n    .bd-num { color: #fff; font-size: 15px; font-weight: 700; }\n    .bd-pct { color: #64748b; font-size: 11px; margin-left: 4px; }\n\n    /* ═══ Status Overview ═══ */\n    .status-overview { padding: 0 24px 24px; }\n    .so-card { display: inline-flex; align-items: center; gap: 8px; background: rgba(255,255,255,0.02); border: 1px solid rgba(255,255,255,0.05); border-radius: 10px; padding: 12px 16px; margin: 0 8px 8px 0; }\n    .so-dot { width: 8px; height: 8px; border-radius: 50%; }\n    .so-dot-running, .so-dot-active { background: #22c55e; box-shadow: 0 0 6px rgba(34,197,94,0.4); }\n    .so-dot-stopped, .so-dot-inactive { background: #ef4444; }\n    .so-dot-warning, .so-dot-degraded { background: #f59e0b; animation: dotPulse 2s ease infinite; }\n    @keyframes dotPulse { 0%,100% { opacity: 1; } 50% { opacity: 0.4; } }\n    .so-num { color: #fff; font-size: 18px; font-weight: 700; }\n    .so-label { color: #94a3b8; font-size: 11px; }\n\n    .so-divider { height: 1px; background: rgba(255,255,255,0.05); margin: 12px 0; }\n\n    .so-exposure { display: flex; flex-direction: column; gap: 6px; }\n    .so-exp-label { color: #64748b; font-size: 10px; font-weight: 600; text-transform: uppercase; letter-spacing: 0.5px; margin-bottom: 2px; }\n    .so-exp-row { display: flex; justify-content: space-between; align-items: center; }\n    .so-exp-name { color: #94a3b8; font-size: 12px; }\n    .so-exp-val { color: #fca5a5; font-size: 12px; font-weight: 700; font-family: 'Consolas', monospace; }\n\n    /* ═══ Table ═══ */\n    .table-wrapper { overflow-x: auto; }\n    .data-table { width: 100%; border-collapse: collapse; font-size: 13px; }\n    .data-table thead th {\n        color: #64748b; font-size: 11px; font-weight: 600;\n        text-transform: uppercase; letter-spacing: 0.5px;\n        padding: 0 14px 14px; text-align: start;\n        border-bottom: 1px solid rgba(255,255,255,0.06); white-space: nowrap;\n    }\n    .data-table thead th.center { text-align: center; }\n    .data-table tbody td { padding: 13px 14px; color: #e2e8f0; border-bottom: 1px solid rgba(255,255,255,0.03); white-space: nowrap; }\n    .table-row-hover { transition: background 0.2s; }\n    .table-row-hover:hover { background: rgba(255,255,255,0.03); }\n    .row-exposure { background: rgba(239,68,68,0.02); }\n    .row-exposure:hover { background: rgba(239,68,68,0.05); }\n    .center { text-align: center; }\n    .text-dim { color: #334155; }\n\n    /* ═══ Table Cells ═══ */\n    .product-cell { display: flex; align-items: center; gap: 10px; }\n    .product-icon { width: 28px; height: 28px; border-radius: 8px; display: flex; align-items: center; justify-content: center; font-size: 13px; flex-shrink: 0; }\n    .product-name { color: #fff; font-weight: 600; }\n\n    .ver-badge { font-family: 'Consolas', monospace; font-size: 12px; color: #94a3b8; background: rgba(255,255,255,0.03); padding: 2px 8px; border-radius: 4px; }\n\n    .host-cell { display: flex; align-items: center; gap: 6px; }\n    .host-icon { font-size: 13px; opacity: 0.5; }\n    .host-name { color: #cbd5e1; }\n\n    .port-badge { font-family: 'Consolas', monospace; font-size: 12px; color: #93c5fd; background: rgba(59,130,246,0.08); padding: 2px 8px; border-radius: 4px; }\n\n    .status-dot { display: inline-block; width: 8px; height: 8px; border-radius: 50%; margin-right: 6px; vertical-align: middle; }\n    .status-dot-running, .status-dot-active { background: #22c55e; box-shadow: 0 0 6px rgba(34,197,94,0.4); }\n    .status-dot-stopped, .status-dot-inactive { background: #ef4444; }\n    .status-dot-warning, .status-dot-degraded { background: #f59e0b; }\n    .status-text { font-size: 12px; color: #94a3b8; }\n\n    .license-badge { font-size: 10px; font-weight: 600; padding: 3px 10px; border-radius: 6px; }\n    .lic-commercial { background: rgba(245,158,11,0.1); color: #fcd34d; }\n    .lic-free { background: rgba(34,197,94,0.1); color: #86efac; }\n    .lic-unknown { background: rgba(100,116,139,0.1); color: #94a3b8; }\n\n    .exposure-val { color: #fca5a5; font-weight: 700; font-family: 'Consolas', monospace; }\n\n    .disc-cell { display: flex; flex-direction: column; }\n    .disc-date { color: #94a3b8; font-size: 12px; }\n    .disc-ago { color: #475569; font-size: 10px; }\n\n    /* ═══ Responsive ═══ */\n    @media (max-width: 1024px) {\n        .summary-grid { grid-template-columns: repeat(2, 1fr); }\n        .mid-grid { grid-template-columns: 1fr; }\n    }\n    @media (max-width: 640px) { .summary-grid { grid-template-columns: 1fr; } }\n</style>");
    }

    /// <summary>
    /// The first render happens while this method awaits, and the framework renders again when it
    /// returns. The empty catch turns any failure into a null _data. The finally block clears
    /// _loading on both success and failure, so the loader never stays on screen forever.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            _data = await Api.GetMiddlewareSummaryAsync();
        }
        catch { _data = null; }
        finally { _loading = false; }
    }

    /// <summary>
    /// Scales by thousands or millions with a suffix. For example, 2,400,000 gives 2.4M, 15,300
    /// gives 15K and 999 gives 999. N0 rounds the thousands case, so 999,999 becomes 999.999 and
    /// prints as 1,000K rather than switching to M. Group separators and decimal marks follow the
    /// current culture.
    /// </summary>
    private string FormatMoney(decimal amount)
    {
        return amount >= 1_000_000 ? $"{amount / 1_000_000:N1}M"
             : amount >= 1_000 ? $"{amount / 1_000:N0}K"
             : $"{amount:N0}";
    }

    /// <summary>
    /// Case-insensitive substring tests are checked in a fixed order, and the first match wins. A
    /// name containing both "forms" and "http" gets the forms icon. A name matching none of the
    /// tests gets the generic wrench.
    /// </summary>
    private string GetProductEmoji(string product)
    {
        var lower = product.ToLower();
        return lower.Contains("weblogic") ? "🌐" :
               lower.Contains("forms") ? "📋" :
               lower.Contains("soa") ? "🔗" :
               lower.Contains("http") ? "🌍" :
               lower.Contains("odi") ? "🔄" : "🔧";
    }

    /// <summary>
    /// Uses the same order and substrings as GetProductEmoji, so a product's icon and color always
    /// come from the same branch. Every result is a six-digit hex literal, which HexToRgb depends
    /// on.
    /// </summary>
    private string GetProductColor(string product)
    {
        var lower = product.ToLower();
        return lower.Contains("weblogic") ? "#8b5cf6" :
               lower.Contains("forms") ? "#3b82f6" :
               lower.Contains("soa") ? "#06b6d4" :
               lower.Contains("http") ? "#22c55e" :
               lower.Contains("odi") ? "#f59e0b" : "#64748b";
    }

    /// <summary>
    /// For example, a name containing "weblogic" gives #8b5cf6, which becomes "rgba(139,92,246,
    /// 0.12)".
    /// </summary>
    private string GetProductBg(string product) => "rgba(" + HexToRgb(GetProductColor(product)) + ", 0.12)";

    /// <summary>
    /// Expects exactly six hex digits after an optional leading '#', read as two-digit red, green
    /// and blue pairs. A shorter string would make Substring throw. The only caller passes
    /// GetProductColor output, which always has this form.
    /// </summary>
    private string HexToRgb(string hex)
    {
        hex = hex.TrimStart('#');
        var r = Convert.ToInt32(hex.Substring(0, 2), 16);
        var g = Convert.ToInt32(hex.Substring(2, 2), 16);
        var b = Convert.ToInt32(hex.Substring(4, 2), 16);
        return $"{r},{g},{b}";
    }

    /// <summary>
    /// Lowercases the text first, so "Named User Plus" and "named user plus" both map to
    /// lic-commercial. A null input gives null from ?. and falls through to the discard arm,
    /// lic-unknown, as does any unlisted text.
    /// </summary>
    private string GetLicenseClass(string? licenseType) => licenseType?.ToLower() switch
    {
        "commercial" or "named user plus" or "processor" => "lic-commercial",
        "free" or "included" => "lic-free",
        _ => "lic-unknown"
    };

    /// <summary>
    /// Subtracts the timestamp from the current UTC time and reports the largest unit that applies,
    /// truncated. For example, 45 days gives "1mo ago", with a month fixed at 30 days, 36 hours
    /// gives "1d ago", 90 minutes gives "1h ago", and 30 minutes gives "Just now". A timestamp in
    /// the future gives a negative difference and also "Just now".
    /// </summary>
    private string GetTimeAgo(DateTime dt)
    {
        var diff = DateTime.UtcNow - dt;
        if (diff.TotalDays >= 30) return $"{(int)(diff.TotalDays / 30)}mo ago";
        if (diff.TotalDays >= 1) return $"{(int)diff.TotalDays}d ago";
        if (diff.TotalHours >= 1) return $"{(int)diff.TotalHours}h ago";
        return "Just now";
    }
}
