namespace LordaVan.Core.Entities;

/// <summary>
/// A report scheduled for an organization.
/// </summary>
public class ScheduledReport : BaseEntity
{
    /// <summary>
    /// The owning organization is the only field stored on this entity.
    /// </summary>
    public Guid OrganizationId { get; set; }
}
