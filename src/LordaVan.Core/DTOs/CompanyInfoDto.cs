/*
 * Holds the company details edited on the Company info page as mutable properties. Every string
 * defaults to empty except LicenseMetric, which starts as "Processor", and EmployeeCount starts at
 * 100. The parameterless constructor keeps those defaults. The full constructor overwrites every
 * property with the given arguments, including nulls or empty strings.
 */
namespace LordaVan.Core.DTOs;

/// <summary>
/// Company details edited on the Company info page.
/// </summary>
public sealed class CompanyInfoDto
{
    public string CompanyName { get; set; } = string.Empty;
    public string Industry { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    public string ContactPerson { get; set; } = string.Empty;
    public string ContactEmail { get; set; } = string.Empty;
    public string ContactPhone { get; set; } = string.Empty;
    public string LicenseMetric { get; set; } = "Processor";
    public string OracleCsi { get; set; } = string.Empty;
    public int EmployeeCount { get; set; } = 100;
    public string Notes { get; set; } = string.Empty;

    public CompanyInfoDto() { }

    /// <summary>
    /// Assigns each argument to the property of the same meaning, in declaration order; no argument
    /// is checked or trimmed.
    /// </summary>
    public CompanyInfoDto(string companyName, string industry, string country, string contactPerson,
        string contactEmail, string contactPhone, string licenseMetric, string oracleCsi, int employeeCount, string notes)
    {
        CompanyName = companyName;
        Industry = industry;
        Country = country;
        ContactPerson = contactPerson;
        ContactEmail = contactEmail;
        ContactPhone = contactPhone;
        LicenseMetric = licenseMetric;
        OracleCsi = oracleCsi;
        EmployeeCount = employeeCount;
        Notes = notes;
    }
}
