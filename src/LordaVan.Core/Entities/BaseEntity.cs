/*
 * Base for the entities here: each instance gets a new Guid key and UTC timestamps when
 * constructed.
 */
namespace LordaVan.Core.Entities;

public abstract class BaseEntity
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
}
