/*
 * Plays a timed intro after the component first renders: awaited delays reveal the progress bar,
 * then the title text, then switch the CSS class to move toward the header, fade out, and finally
 * drop the element. The four properties hold that state and BuildRenderTree reads them. Each step
 * calls StateHasChanged because nothing else re-renders the component between delays. From first
 * render to removal the steps add up to 100 + 300 + 1500 + 1200 + 500 = 3600 ms.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using LordaVan.Dashboard.Services;
namespace LordaVan.Dashboard.Components
{
    public class SplashScreen : ComponentBase
    {
        private bool IsVisible { get; set; } = true;
        private string AnimationState { get; set; } = "initial";
        private bool ShowText { get; set; }
        private bool ShowProgress { get; set; }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Each StateHasChanged below causes another render and another call here with
            // firstRender false, and this check keeps the sequence from starting over.
            if (firstRender)
            {
                await Task.Delay(100);
                ShowProgress = true;
                StateHasChanged();

                await Task.Delay(300);
                ShowText = true;
                StateHasChanged();

                await Task.Delay(1500);
                AnimationState = "moving-to-header";
                StateHasChanged();

                await Task.Delay(1200);
                AnimationState = "fade-out";
                StateHasChanged();

                await Task.Delay(500);
                IsVisible = false;
                StateHasChanged();
            }
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (IsVisible)
            {
                __builder.OpenElement(0, "div");
                // For example, after the third delay the class is "splash-screen
                // moving-to-header".
                __builder.AddAttribute(1, "class", "splash-screen " + AnimationState);
                __builder.AddAttribute(2, "b-7t1mmn28yb");

                __builder.AddMarkupContent(3, "<div class=\"splash-logo-container\" b-7t1mmn28yb><img src=\"_content/LordaVan.Dashboard/images/logo.png\" alt=\"LordaVan\" class=\"splash-logo\" b-7t1mmn28yb></div>");

                if (ShowText)
                {
                    __builder.AddMarkupContent(4, "<div class=\"splash-text-container\" b-7t1mmn28yb><h1 class=\"splash-title\" b-7t1mmn28yb>LordaVan</h1>\n                <p class=\"splash-subtitle\" b-7t1mmn28yb>Your Oracle License Shield</p></div>");
                }

                // The progress bar is placed after the text in markup, but it turns on 300 ms
                // before the text does.
                if (ShowProgress)
                {
                    __builder.AddMarkupContent(5, "<div class=\"progress-wrapper\" b-7t1mmn28yb><div class=\"progress-bar\" b-7t1mmn28yb></div></div>");
                }

                __builder.CloseElement();
            }
        }
    }
}
