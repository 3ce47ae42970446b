/*
 * Tenant record holding company and contact details, plan, limits and license metric, with its
 * environments and license entitlements as child collections.
 */
using LordaVan.Core.Enums;

namespace LordaVan.Core.Entities;

public class Organization : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public string Slug { get; set; } = string.Empty;
    public PlanType Plan { get; set; }
    public string ContactEmail { get; set; } = string.Empty;
    public string CompanyName { get; set; } = string.Empty;
    public string Industry { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    public string ContactPerson { get; set; } = string.Empty;
    public string ContactPhone { get; set; } = string.Empty;
    /// <summary>
    /// MaxServers starts at 5 and EmployeeCount at 100; these are only initial values and are not
    /// checked here.
    /// </summary>
    public int MaxServers { get; set; } = 5;
    /// <summary>
    /// This is a free string rather than the LicenseMetricType enum, so any text is accepted.
    /// </summary>
    public string LicenseMetric { get; set; } = "Processor"; // "Processor" or "NUP"
    public string OracleCsi { get; set; } = string.Empty;
    public int EmployeeCount { get; set; } = 100;
    public string Notes { get; set; } = string.Empty;
    public string EncryptionKeyId { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Both collections start as empty lists, so items can be added without a null check.
    /// </summary>
    public ICollection<Environment> Environments { get; set; } = new List<Environment>();
    public ICollection<LicenseEntitlement> Entitlements { get; set; } = new List<LicenseEntitlement>();
}
