namespace LordaVan.Core.Entities;

/// <summary>
/// A what-if licensing scenario: a list of actions simulated against the latest compliance results.
/// </summary>
public class WhatIfScenario : BaseEntity
{
    public Guid OrganizationId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string CreatedBy { get; set; } = string.Empty;

    /// <summary>JSON array of actions (RemoveHost, DowngradeEdition, AddLicenses, ...)</summary>
    public string ActionsJson { get; set; } = "[]";
    public bool IsArchived { get; set; }

    // Simulation results
    public bool IsCalculated { get; set; }
    /// <summary>
    /// The results are nullable so a scenario can be saved before any simulation runs. ActionsJson
    /// starts as "[]" so a new scenario parses as no actions.
    /// </summary>
    public DateTime? CalculatedAt { get; set; }
    public decimal? CurrentExposureUSD { get; set; }
    public decimal? ProjectedExposureUSD { get; set; }
    public decimal? SavingsUSD { get; set; }
    public decimal? CurrentCompliancePercent { get; set; }
    public decimal? ProjectedCompliancePercent { get; set; }
    public string? ResultDetailsJson { get; set; }
}
