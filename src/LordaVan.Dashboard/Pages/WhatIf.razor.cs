/*
 * Builds, lists, simulates and archives what-if scenarios. The form collects actions one at a time
 * into _actions. Each action keeps its raw type, target id and value, plus a readable description
 * built from the host or database label and a formatted value. Creating a scenario serializes the
 * whole list to JSON for the service. Hosts, databases and scenarios load on initialization, and
 * the scenario list reloads after each create, simulate or archive.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using LordaVan.Core;
using LordaVan.Dashboard.Services;
using LordaVan.Infrastructure.Services;

namespace LordaVan.Dashboard.Pages;

public partial class WhatIf
{
    [Inject] private LocalizationService L { get; set; } = default!;
    [Inject] private LordaVanLocalService Api { get; set; } = default!;

    /// <summary>The action types WhatIfSimulator applies; those in HostTypes target a host, AddLicenses nothing, the others a database.</summary>
    private static readonly string[] Types = ["RemoveHost", "DowngradeEdition", "ChangePartition", "AddLicenses", "DisableOption", "MigrateToCloud"];
    /// <summary>
    /// Deciding whether the target list shows hosts or databases depends on membership here.
    /// </summary>
    private static readonly string[] HostTypes = ["RemoveHost", "ChangePartition", "MigrateToCloud"];

    private List<WhatIfScenarioDto> _scenarios = [];
    private List<HostDto> _hosts = [];
    private List<DatabaseComplianceDto> _dbs = [];
    private readonly List<WhatIfAction> _actions = [];
    private bool _showForm;
    /// <summary>
    /// _type starts at the first action type, RemoveHost.
    /// </summary>
    private string _name = "", _desc = "", _type = Types[0], _target = "", _value = "";
    private string? _error;
    private Guid? _resultId;

    /// <summary>
    /// AddLicenses needs no target but a positive whole number, so "5" passes and "0" or "1.5"
    /// fail. DisableOption needs a target and a positive decimal. Every other type needs only a
    /// target.
    /// </summary>
    private bool CanAdd => (_type == "AddLicenses" || _target != "") && _type switch
    {
        "AddLicenses" => int.TryParse(_value, out var n) && n > 0,
        "DisableOption" => decimal.TryParse(_value, out var v) && v > 0,
        _ => true
    };

    protected override async Task OnInitializedAsync()
    {
        _hosts = await Api.GetServersAsync();
        _dbs = (await Api.GetComplianceOverviewAsync()).Databases;
        await LoadAsync();
    }

    private async Task LoadAsync() => _scenarios = await Api.GetWhatIfScenariosAsync();

    /// <summary>
    /// Called whenever the type changes and after each added action. ChangePartition defaults its
    /// value to "Hard", and every other type starts with an empty value.
    /// </summary>
    private void TypeChanged() { _target = ""; _value = _type == "ChangePartition" ? "Hard" : ""; }

    private void AddAction()
    {
        // Host-type actions resolve the selected id to a hostname. Others look up the database
        // label. AddLicenses has an empty target, so both lookups find nothing and the label is
        // null.
        var target = HostTypes.Contains(_type) ? _hosts.FirstOrDefault(h => h.Id.ToString() == _target)?.Hostname
            : _dbs.FirstOrDefault(d => d.DatabaseId.ToString() == _target) is { } d ? DbLabel(d) : null;
        // The value is only reformatted for display. For DisableOption, "1500" shows as "$1,500",
        // and it parses because CanAdd already required a valid decimal.
        var value = _type switch
        {
            "ChangePartition" => L.T(_value == "Hard" ? "whatif.hard" : "whatif.soft"),
            "DisableOption" => $"${decimal.Parse(_value):N0}",
            _ => _value
        };
        // Empty target and value are stored as null. The description joins only the non-empty
        // label and value with " · ", so an AddLicenses action of "5" is described as "5".
        _actions.Add(new WhatIfAction
        {
            Type = _type, TargetId = _target == "" ? null : _target, Value = _value == "" ? null : _value,
            Description = string.Join(" · ", new[] { target, value }.Where(x => !string.IsNullOrEmpty(x)))
        });
        // Resets target and value for the next action but keeps the selected type.
        TypeChanged();
    }

    private async Task CreateAsync()
    {
        try
        {
            // The name is trimmed before sending; the description is sent as typed.
            await Api.CreateWhatIfScenarioAsync(_name.Trim(), _desc, JsonSerializer.Serialize(_actions));
            // The form is reset only when creation succeeds; on an InvalidOperationException the
            // entered name, description and actions stay for correction.
            _error = null; _showForm = false; _name = _desc = ""; _actions.Clear();
            await LoadAsync();
        }
        catch (InvalidOperationException ex) { _error = ex.Message; }
    }

    private async Task SimulateAsync(Guid id)
    {
        await Api.SimulateWhatIfAsync(id);
        // Remembers which scenario was simulated last, so the page can single out its result.
        _resultId = id;
        await LoadAsync();
    }

    private async Task ArchiveAsync(Guid id)
    {
        await Api.ArchiveWhatIfAsync(id);
        await LoadAsync();
    }

    /// <summary>
    /// Reads a stored action list case-insensitively; JSON that does not parse, or the literal
    /// null, yields an empty list.
    /// </summary>
    private static List<WhatIfAction> Parse(string json)
    {
        try { return JsonSerializer.Deserialize<List<WhatIfAction>>(json, JsonDefaults.CaseInsensitive) ?? []; }
        catch (JsonException) { return []; }
    }

    /// <summary>
    /// The translation key is "whatif.type_" plus the lower-cased type, for example
    /// "whatif.type_removehost".
    /// </summary>
    private string Label(WhatIfAction a) => L.T("whatif.type_" + a.Type.ToLowerInvariant()) + (string.IsNullOrEmpty(a.Description) ? "" : ": " + a.Description);
    /// <summary>
    /// When an instance has the same name as its host, the label shows the name once.
    /// </summary>
    private static string DbLabel(DatabaseComplianceDto d) => d.InstanceName == d.HostName ? d.InstanceName : $"{d.InstanceName} · {d.HostName}";
    private static string Money(decimal? v) => v is { } m ? $"${m:N0}" : "—";
    private static string Pct(decimal? v) => v is { } p ? $"{p:N0}%" : "—";
}
