/*
 * Groups an organization's discovered hosts under a named, typed environment; each host points
 * back here through its EnvironmentId.
 */
using LordaVan.Core.Enums;

namespace LordaVan.Core.Entities;

public class Environment : BaseEntity
{
    public Guid OrganizationId { get; set; }
    public string Name { get; set; } = string.Empty;
    public EnvironmentType Type { get; set; }
    public string? Description { get; set; }

    public Organization? Organization { get; set; }
    public ICollection<DiscoveredHost> Hosts { get; set; } = new List<DiscoveredHost>();
}
