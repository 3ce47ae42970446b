namespace LordaVan.License;

/// <summary>
/// What the dashboard asks at start: may the user pass the splash (trial or licence in force)?
/// </summary>
public sealed class LicenseGuardService(LicenseManager manager)
{
    /// <summary>
    /// Passing true lets the first call on a machine with no trial.dat start the trial.
    /// </summary>
    public bool IsAllowed() => manager.Check(allowBuiltInTrial: true).IsValid;
}
