/*
 * Drives the policy update page. PickAsync lets the user pick one file and has OraPolicyService
 * validate it. ApplyAsync applies that validated policy only when CanApply holds, then clears the
 * validation so the same result cannot be applied twice. _busy blocks applying while a validation
 * or apply is running. IssueText turns the service's issue codes into localized text, falling back
 * to the service's own message for unknown codes.
 */
using Microsoft.AspNetCore.Components;
using LordaVan.Core.Policy;
using LordaVan.Dashboard.Services;
using LordaVan.Engine.Policy;

namespace LordaVan.Dashboard.Pages;

/// <summary>Policy update: pick a .orapolicy file, see its validation, apply it when valid; the policy in force and the history.</summary>
public partial class PolicyUpdate
{
    [Inject] private LocalizationService L { get; set; } = default!;
    [Inject] private OraPolicyService Policy { get; set; } = default!;
    [Inject] private IFolderDialogService Dialogs { get; set; } = default!;

    private PolicyValidationResult? _validation;
    private PolicyApplyResult? _applied;
    private bool _busy;

    /// <summary>
    /// Applying needs a finished validation that found no errors and produced a parsed policy, with
    /// no operation running.
    /// </summary>
    private bool CanApply => !_busy && _validation is { IsValid: true, Policy: not null };

    private async Task PickAsync()
    {
        // The filter pairs a label with patterns, so the first entry offers *.orapolicy and
        // *.json. Only the first picked file is used.
        var file = Dialogs.BrowseFiles(L.T("policy.pick"),
            $"{L.T("policy.filter_policies")}|*.orapolicy;*.json|{L.T("policy.filter_all")}|*.*")?.FirstOrDefault();
        if (file is null) return;
        _busy = true;
        // Clears the previous apply result so an old success or failure is not shown next to a new
        // validation.
        _applied = null;
        try { _validation = await Policy.ValidateAsync(file); }
        finally { _busy = false; }
    }

    private async Task ApplyAsync()
    {
        if (!CanApply) return;
        _busy = true;
        try
        {
            // Only the file name, not the full path, is passed on for the history record.
            _applied = await Policy.ApplyAsync(_validation!.Policy!, Path.GetFileName(_validation.FilePath));
            _validation = null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A file write failure is reported through the same result type as a success, with
            // Success false and the exception text.
            _applied = new PolicyApplyResult { Success = false, Error = ex.Message };
        }
        finally { _busy = false; }
    }

    /// <summary>The reason of an error or warning in the user's language (the service's English text stays as a tooltip).</summary>
    private string IssueText(PolicyIssue issue) => issue.Code switch
    {
        "PARSE" => L.T("policy.err_parse"),
        "SIGNATURE" => string.IsNullOrWhiteSpace(_validation?.Policy?.Signature) ? L.T("policy.err_unsigned") : L.T("policy.err_signature"),
        "APP_VERSION" => L.T("policy.err_app_version", _validation?.Policy?.MinAppVersion ?? ""),
        "SAME_VERSION" => L.T("policy.warn_same_version", _validation?.Policy?.Version ?? ""),
        "EMPTY" => L.T("policy.warn_empty"),
        _ => issue.Message,
    };
}
