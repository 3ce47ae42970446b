/*
 * Sets up routing for the whole app: a Router looks for routable components in the assembly that
 * holds App, and for a matched URL a RouteView renders the page inside MainLayout. For a URL with
 * no match, the NotFound branch sets the page title and shows an alert paragraph, wrapped in the
 * same MainLayout through a LayoutView. The number passed to each builder call is a fixed sequence
 * position that the renderer uses to diff one render against the next.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using LordaVan.Dashboard.Shared;
#nullable disable
#pragma warning disable 1591

namespace LordaVan.Dashboard
{
    public class App : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.Router>(0);
            // Only this assembly is given to the Router, so only pages compiled into it can be
            // matched.
            __builder.AddComponentParameter(1, "AppAssembly", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Reflection.Assembly>(typeof(global::LordaVan.Dashboard.App).Assembly));
            __builder.AddAttribute(2, "Found", (global::Microsoft.AspNetCore.Components.RenderFragment<global::Microsoft.AspNetCore.Components.RouteData>)((routeData) => (__b3) => {
                __b3.OpenComponent<global::Microsoft.AspNetCore.Components.RouteView>(3);
                __b3.AddComponentParameter(4, "RouteData", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.RouteData>(routeData));
                // MainLayout applies to any matched page that does not name a layout of its own.
                __b3.AddComponentParameter(5, "DefaultLayout", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Type>(typeof(global::LordaVan.Dashboard.Shared.MainLayout)));
                __b3.CloseComponent();
            }
            ));
            __builder.AddAttribute(6, "NotFound", (global::Microsoft.AspNetCore.Components.RenderFragment)((__b2) => {
                __b2.OpenComponent<global::Microsoft.AspNetCore.Components.Web.PageTitle>(7);
                __b2.AddAttribute(8, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__b3) => {
                    __b3.AddContent(9, "Not found");
                }
                ));
                __b2.CloseComponent();
                __b2.AddMarkupContent(10, "\n\t\t");
                // The NotFound branch has no RouteView, so the layout must be wrapped around its
                // content here; without it the message would render with no sidebar or top bar.
                __b2.OpenComponent<global::Microsoft.AspNetCore.Components.LayoutView>(11);
                __b2.AddComponentParameter(12, "Layout", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Type>(typeof(global::LordaVan.Dashboard.Shared.MainLayout)));
                __b2.AddAttribute(13, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__b3) => {
                    __b3.AddMarkupContent(14, "<p role=\"alert\">Sorry, nothing here.</p>");
                }
                ));
                __b2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
