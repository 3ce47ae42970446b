/*
 * Renders the license activation page at /activate by building its render tree by hand, and reads
 * and changes license state through the injected license manager. On initialization it loads the
 * machine ID and license status, then either redirects to the root with a full reload or fills the
 * banner and trial-button fields. BuildRenderTree reads those fields on every render, along with
 * the message fields that the Activate and Copy handlers set. After the first render, a short
 * delay sets the visibility flag so the card's CSS entrance transition plays.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using LordaVan.License;

namespace LordaVan.Dashboard.Pages;

[Route("/activate")]
public class Activate : ComponentBase
{
    /// <summary>
    /// The framework injects these after construction, so they can be used from OnInitialized
    /// onward. The default! initializer only silences nullability warnings.
    /// </summary>
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private LicenseManager LicMgr { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// Loaded once in OnInitialized, then reused for the read-only input, the clipboard copy and
    /// the machine-mismatch error text.
    /// </summary>
    private string _machineId = "";
    private string _licenseKey = "";
    private string _statusText = "";
    /// <summary>
    /// _statusClass and _messageClass hold CSS class names (status-trial, status-expired,
    /// msg-success, msg-error) that match rules in the inline style block.
    /// </summary>
    private string _statusClass = "";
    private string _message = "";
    private string _messageClass = "";
    private string _copyText = "Copy";
    /// <summary>
    /// _trialDays is rendered only when _showTrialBtn is true, and OnInitialized sets that only for
    /// a valid trial.
    /// </summary>
    private bool _showTrialBtn;
    private int _trialDays;
    /// <summary>
    /// Starts false, so the card first renders at opacity 0 and slides into place once card-enter
    /// is added.
    /// </summary>
    private bool _visible;

    /// <summary>
    /// Each frame carries a fixed sequence number that the renderer uses to match frames between
    /// renders. The numbers must stay constant per call site, including inside the if blocks, or
    /// diffing pairs the wrong elements. Every Open call needs a matching Close.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // PageTitle receives its text as a ChildContent render fragment, which sets the browser
        // tab title.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddMarkupContent(2, "License Activation — LordaVan")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "activate-page");

        builder.OpenElement(6, "div");
        // Adding card-enter after the first render starts the 0.6 s opacity and translate
        // transition defined for .activate-card.
        builder.AddAttribute(7, "class", "activate-card " + (_visible ? "card-enter" : ""));
        builder.AddMarkupContent(8, "<div class=\"activate-header\"><div class=\"logo-container\"><div class=\"logo-glow\"></div>\n                <img src=\"_content/LordaVan.Dashboard/images/logo.png\" alt=\"LordaVan\" class=\"activate-logo\"></div>\n            <h1 class=\"brand-name\">LordaVan</h1>\n            <div class=\"brand-tagline\">License Activation</div></div>\n\n        \n        ");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "status-banner " + _statusClass);
        builder.AddContent(11, _statusText);
        builder.CloseElement();
        builder.AddMarkupContent(12, "\n\n        \n        ");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "field-group");
        builder.AddMarkupContent(15, "<label class=\"field-label\">Your Machine ID (send to support)</label>\n            ");
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "machine-row");
        builder.OpenElement(18, "input");
        builder.AddAttribute(19, "type", "text");
        builder.AddAttribute(20, "class", "field-input mono");
        builder.AddAttribute(21, "value", _machineId);
        // An attribute added without a value renders as a boolean, so the ID can be selected and
        // copied but not edited.
        builder.AddAttribute(22, "readonly");
        builder.CloseElement();
        builder.AddMarkupContent(23, "\n                ");
        builder.OpenElement(24, "button");
        builder.AddAttribute(25, "class", "btn-copy");
        builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyMachineId));
        builder.AddContent(27, _copyText);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(28, "\n\n        \n        ");

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "field-group");
        builder.AddMarkupContent(31, "<label class=\"field-label\">License Key</label>\n            ");
        builder.OpenElement(32, "textarea");
        builder.AddAttribute(33, "class", "field-input mono");
        builder.AddAttribute(34, "rows", "3");
        builder.AddAttribute(35, "placeholder", "Paste your license key here...");
        // These three calls form two-way binding. The value comes from _licenseKey, and onchange
        // writes the edited text back when the textarea loses focus. SetUpdatesAttributeName tells
        // the renderer that this handler updates value, so it keeps the DOM value in step.
        builder.AddAttribute(36, "value", BindConverter.FormatValue(_licenseKey));
        builder.AddAttribute(37, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _licenseKey = value, _licenseKey));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        // The result box is left out until a handler sets _message, so no empty box appears on
        // first load.
        if (!string.IsNullOrEmpty(_message))
        {
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "result-msg " + _messageClass);
            builder.AddContent(40, _message);
            builder.CloseElement();
        }

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "btn-row");
        if (_showTrialBtn)
        {
            builder.OpenElement(43, "button");
            builder.AddAttribute(44, "class", "btn-secondary");
            builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ContinueTrial));
            // With _trialDays of 5, for example, the button reads "Continue Trial (5 days left)".
            builder.AddMarkupContent(46, "\n                    Continue Trial (");
            builder.AddContent(47, _trialDays);
            builder.AddMarkupContent(48, " days left)\n                ");
            builder.CloseElement();
        }
        builder.OpenElement(49, "button");
        builder.AddAttribute(50, "class", "btn-primary");
        builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ActivateLicense));
        builder.AddContent(52, "Activate");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(53, "\n\n        ");
        builder.AddMarkupContent(54, "<div class=\"buy-link\"><a href=\"https://payhip.com/WelsaVia\" target=\"_blank\">Purchase a license</a></div>");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(55, "\n\n\n");
        // The styles are emitted inline with the component, so the class names used above take
        // effect only through these rules.
        builder.AddMarkupContent(56, "<style>\n    .activate-page {\n        width: 100%;\n        display: flex;\n        justify-content: center;\n        padding: 2rem;\n    }\n    .activate-card {\n        background: rgba(15, 23, 42, 0.95);\n        border: 1px solid rgba(59, 130, 246, 0.15);\n        border-radius: 16px;\n        padding: 2.5rem;\n        width: 100%;\n        max-width: 520px;\n        opacity: 0;\n        transform: translateY(20px);\n        transition: all 0.6s ease;\n    }\n    .activate-card.card-enter {\n        opacity: 1;\n        transform: translateY(0);\n    }\n    .activate-header {\n        text-align: center;\n        margin-bottom: 1.5rem;\n    }\n    .logo-container { position: relative; display: inline-block; }\n    .logo-glow {\n        position: absolute; inset: -20px; border-radius: 50%;\n        background: radial-gradient(circle, rgba(59,130,246,0.3) 0%, transparent 70%);\n        filter: blur(15px); z-index: 0;\n    }\n    .activate-logo { width: 80px; position: relative; z-index: 1; }\n    .brand-name { color: #e2e8f0; font-size: 1.8rem; margin: 0.5rem 0 0; }\n    .brand-tagline { color: #64748b; font-size: 0.9rem; }\n    .status-banner {\n        text-align: center; padding: 0.75rem; border-radius: 8px;\n        font-weight: 600; margin-bottom: 1.5rem; font-size: 0.9rem;\n    }\n    .status-trial { background: rgba(245,158,11,0.15); color: #fbbf24; border: 1px solid rgba(245,158,11,0.3); }\n    .status-expired { background: rgba(239,68,68,0.15); color: #f87171; border: 1px solid rgba(239,68,68,0.3); }\n    .field-group { margin-bottom: 1rem; }\n    .field-label { display: block; color: #94a3b8; font-size: 0.85rem; margin-bottom: 0.4rem; }\n    .field-input {\n        width: 100%; background: rgba(30,41,59,0.8); border: 1px solid rgba(71,85,105,0.5);\n        border-radius: 8px; padding: 0.7rem 1rem; color: #e2e8f0; font-size: 0.9rem;\n        outline: none; transition: border-color 0.2s; box-sizing: border-box;\n    }\n    .field-input:focus { border-color: rgba(59,130,246,0.5); }\n    .field-input.mono { font-family: 'Consolas', 'Courier New', monospace; }\n    textarea.field-input { resize: vertical; }\n    .machine-row { display: flex; gap: 0.5rem; }\n    .machine-row .field-input { flex: 1; }\n    .btn-copy {\n        background: rgba(59,130,246,0.2); color: #60a5fa; border: 1px solid rgba(59,130,246,0.3);\n        border-radius: 8px; padding: 0 1rem; cursor: pointer; font-size: 0.85rem; white-space: nowrap;\n    }\n    .btn-copy:hover { background: rgba(59,130,246,0.3); }\n    .btn-row { display: flex; gap: 0.75rem; justify-content: flex-end; margin-top: 1.5rem; }\n    .btn-primary {\n        background: linear-gradient(135deg, #3b82f6, #2563eb); color: white;\n        border: none; border-radius: 8px; padding: 0.75rem 2rem;\n        font-weight: 600; cursor: pointer; font-size: 0.95rem;\n    }\n    .btn-primary:hover { filter: brightness(1.1); }\n    .btn-secondary {\n        background: rgba(51,65,85,0.5); color: #94a3b8;\n        border: 1px solid rgba(71,85,105,0.5); border-radius: 8px;\n        padding: 0.75rem 1.5rem; cursor: pointer; font-size: 0.9rem;\n    }\n    .btn-secondary:hover { background: rgba(51,65,85,0.8); }\n    .result-msg {\n        padding: 0.75rem 1rem; border-radius: 8px; font-size: 0.85rem;\n        margin-top: 0.75rem; white-space: pre-wrap;\n    }\n    .msg-success { background: rgba(34,197,94,0.15); color: #4ade80; border: 1px solid rgba(34,197,94,0.3); }\n    .msg-error { background: rgba(239,68,68,0.15); color: #f87171; border: 1px solid rgba(239,68,68,0.3); }\n    .buy-link { text-align: center; margin-top: 1rem; }\n    .buy-link a { color: #60a5fa; text-decoration: none; font-size: 0.85rem; }\n    .buy-link a:hover { text-decoration: underline; }\n</style>");
    }

    protected override void OnInitialized()
    {
        _machineId = LicMgr.GetMachineId();
        // The branches below depend on IsValid, IsTrial and IsExpired from the returned status.
        var status = LicMgr.Check(allowBuiltInTrial: false);

        // If already licensed, redirect to dashboard
        if (status.IsValid && !status.IsTrial)
        {
            // forceLoad makes the browser do a full page load of the root instead of client-side
            // routing. Returning early leaves the banner fields empty for any render that happens
            // before the page unloads.
            Nav.NavigateTo("/", forceLoad: true);
            return;
        }

        if (status.IsTrial && status.IsValid)
        {
            _trialDays = status.DaysRemaining;
            _statusText = $"Trial - {_trialDays} days remaining";
            _statusClass = "status-trial";
            _showTrialBtn = true;
        }
        else if (status.IsTrial && status.IsExpired)
        {
            // An expired trial hides the trial button, so the only way forward on this page is
            // activation.
            _statusText = "Trial expired - please activate a license";
            _statusClass = "status-expired";
            _showTrialBtn = false;
        }
        else
        {
            // A trial status that is neither valid nor expired matches neither branch above and
            // ends up here with the generic text.
            _statusText = "No valid license";
            _statusClass = "status-expired";
            _showTrialBtn = false;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Waiting 100 ms lets the browser paint the card in its hidden state before _visible
        // flips. StateHasChanged is needed because OnAfterRenderAsync does not rerender on its
        // own. Running this only on the first render keeps later renders from restarting the
        // animation.
        if (firstRender) { await Task.Delay(100); _visible = true; StateHasChanged(); }
    }

    private void ActivateLicense()
    {
        // Empty or whitespace-only input is rejected before Activate is called. The event callback
        // rerenders afterwards, so the error appears.
        if (string.IsNullOrWhiteSpace(_licenseKey))
        {
            _message = "Please enter a license key.";
            _messageClass = "msg-error";
            return;
        }

        // Leading and trailing whitespace picked up when pasting is removed, but whitespace inside
        // the key is kept.
        var result = LicMgr.Activate(_licenseKey.Trim());
        if (result.IsValid)
        {
            _message = $"Activated! Licensed to {result.LicensedTo}";
            _messageClass = "msg-success";
            // The success message is set first, but the full reload to the root replaces the page,
            // so it may be visible only briefly.
            Nav.NavigateTo("/", forceLoad: true);
        }
        else
        {
            _message = result.ErrorMessage;
            // On a machine mismatch, the ID is appended after a blank line. .result-msg uses
            // white-space: pre-wrap, so the two newlines render as a gap.
            if (result.IsMachineMismatch)
                _message += $"\n\nYour Machine ID: {_machineId}";
            _messageClass = "msg-error";
        }
    }

    private void ContinueTrial()
    {
        // A full reload to the root, the same as the licensed redirect in OnInitialized.
        Nav.NavigateTo("/", forceLoad: true);
    }

    private async Task CopyMachineId()
    {
        // The clipboard write runs in the browser through JS interop. If it throws, the label
        // never changes and the exception propagates out of the handler.
        await JS.InvokeVoidAsync("navigator.clipboard.writeText", _machineId);
        _copyText = "Copied!";
        // The explicit rerender shows "Copied!" as soon as it is set, without waiting for the
        // handler's task to finish. The second call restores "Copy" after 2000 ms.
        StateHasChanged();
        await Task.Delay(2000);
        _copyText = "Copy";
        StateHasChanged();
    }
}
