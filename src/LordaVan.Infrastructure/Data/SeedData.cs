using LordaVan.Core.Entities;
using LordaVan.Core.Enums;

namespace LordaVan.Infrastructure.Data;

/// <summary>What a first start needs, run at every start; a second run adds nothing.</summary>
public static class SeedData
{
    public static void EnsureDefaults(LordaVanDbContext db)
    {
        // The organization (the pages take the first) and its environment (the LMS import needs one)
        var org = db.Organizations.FirstOrDefault();
        if (org is null) db.Organizations.Add(org = new Organization { Name = "Default", Slug = "default" });
        if (!db.Environments.Any(e => e.OrganizationId == org.Id))
            db.Environments.Add(new() { OrganizationId = org.Id, Name = "Default", Type = EnvironmentType.Production });
        // The Settings page saves only over a setting it has read
        if (!db.NotificationSettings.Any(n => n.OrganizationId == org.Id))
            db.NotificationSettings.Add(new() { OrganizationId = org.Id, Channel = NotificationChannel.InApp });
        // One save stores everything added above. The existence checks keep later starts from
        // adding duplicates.
        db.SaveChanges();
    }
}
