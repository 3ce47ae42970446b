/*
 * Imports a set of license-measurement script outputs into the local database as one scan. The
 * parser turns the script dictionary into a result. The method then finds or creates the
 * environment's host and database instance, replaces earlier snapshots that share the same content
 * hash, and writes a new snapshot with its features, options, compliance result, middleware and
 * Java rows. Each stage is saved before the next because later rows need the generated ids of
 * host, instance and snapshot. A post-import pipeline then runs, and the method returns a DTO
 * built from the parse result, or null when no environment exists or any step throws.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using LordaVan.Engine;
using LordaVan.Infrastructure.Data;
using LordaVan.Infrastructure.Services;
using LordaVan.License;

namespace LordaVan.Dashboard.Services;

public sealed partial class LordaVanLocalService
{
    /// <summary>
    /// Keys of scripts are script names and values are their text. Both feed the content hash, so
    /// the same outputs under different keys count as new data.
    /// </summary>
    public async Task<LmsParseResultDto?> ImportLmsAsync(Dictionary<string, string> scripts)
    {
        // Any exception, from parsing or from a save, is logged and turned into a null return.
        // Each stage commits on its own, so rows saved by earlier SaveChangesAsync calls stay in
        // place.
        try
        {
            // Parsing runs before the organization lookup, so input that fails to parse throws
            // before the database is touched.
            var result = _lmsParser.Parse(scripts);
            var orgId = await OrgId();

            // Find environment
            var env = await _db.Environments.FirstOrDefaultAsync(e => e.OrganizationId == orgId);
            // Only the first environment of the organization is used. With none, nothing is
            // written and the caller gets null.
            if (env is null) return null;

            // Hosts are matched by hostname within that environment, so every import without a
            // parsed hostname lands on the same shared fallback host.
            var hostname = result.Hostname ?? "LMS-Import-Host";
            var host = await _db.Hosts.FirstOrDefaultAsync(h => h.Hostname == hostname && h.EnvironmentId == env.Id);
            if (host is null)
            {
                // New hosts take defaults where the parser gives nothing: 2 sockets when the
                // socket count is zero or less. The core factor is 1.0 when the platform contains
                // SPARC in any case, otherwise 0.5; for example, a non-SPARC platform with 16
                // cores gets factor 0.5.
                host = new DiscoveredHost
                {
                    EnvironmentId = env.Id,
                    Hostname = hostname,
                    OperatingSystem = result.Platform ?? "Linux",
                    PhysicalCores = result.PhysicalCores,
                    PhysicalSockets = result.PhysicalSockets > 0 ? result.PhysicalSockets : 2,
                    CoreFactor = result.Platform?.Contains("SPARC", StringComparison.OrdinalIgnoreCase) == true ? 1.0m : 0.5m,
                    ProcessorModel = result.Platform?.Contains("SPARC", StringComparison.OrdinalIgnoreCase) == true ? "SPARC" : "Intel Xeon",
                };
                _db.Hosts.Add(host);
            }
            else
            {
                // Update core count from LMS (user may have added cores)
                if (result.PhysicalCores > 0) host.PhysicalCores = result.PhysicalCores;
                // Zero counts from the parser never overwrite stored values, so a partial script
                // set does not erase known core or socket counts.
                host.PhysicalSockets = result.PhysicalSockets > 0 ? result.PhysicalSockets : host.PhysicalSockets;
                host.LastSeenAt = DateTime.UtcNow;
            }
            // Saving here gives a new host its generated Id, which the instance lookup and insert
            // below need.
            await _db.SaveChangesAsync();

            // Find or create DB instance
            var dbName = $"{hostname}-{result.OracleVersion ?? "19.0.0.0"}";
            var dbInst = await _db.DatabaseInstances.FirstOrDefaultAsync(d => d.HostId == host.Id && d.DatabaseName == dbName);
            if (dbInst is null)
            {
                dbInst = new OracleDatabaseInstance
                {
                    HostId = host.Id,
                    InstanceName = hostname,
                    DatabaseName = dbName,
                    Edition = result.Edition,
                    Version = result.OracleVersion ?? "19.0.0.0",
                    Status = InstanceStatus.Running,
                };
                _db.DatabaseInstances.Add(dbInst);
            }
            else
            {
                dbInst.Edition = result.Edition;
                // Edition is always overwritten, while a missing version keeps the stored one.
                dbInst.Version = result.OracleVersion ?? dbInst.Version;
                dbInst.LastSeenAt = DateTime.UtcNow;
            }
            await _db.SaveChangesAsync();

            // Compute content hash from all scripts to detect duplicate imports
            var contentRaw = string.Join("\n", scripts.OrderBy(s => s.Key).Select(s => $"{s.Key}:{s.Value}"));
            // Scripts are ordered by key and joined as key:value lines, so the hash does not
            // depend on dictionary order. The SHA-256 digest in hex is cut to its first 16
            // characters (64 bits) and lowercased.
            var contentHash = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(contentRaw)))[..16].ToLowerInvariant();

            // Find existing snapshots with same content hash for this DB
            var duplicates = await _db.Snapshots.Where(s => s.DatabaseInstanceId == dbInst.Id && s.SnapshotHash == contentHash).ToListAsync();
            // Re-importing identical outputs for the same instance removes the earlier snapshots
            // and their features, options and compliance results, so the same scan is not stored
            // twice.
            if (duplicates.Count > 0)
            {
                // Delete old data with same content hash
                var oldIds = duplicates.Select(s => s.Id).ToList();
                _db.Features.RemoveRange(_db.Features.Where(f => oldIds.Contains(f.SnapshotId)));
                _db.Options.RemoveRange(_db.Options.Where(o => oldIds.Contains(o.SnapshotId)));
                _db.ComplianceResults.RemoveRange(_db.ComplianceResults.Where(r => oldIds.Contains(r.SnapshotId)));
                _db.Snapshots.RemoveRange(duplicates);
                await _db.SaveChangesAsync();
                _logger.LogInformation("Replaced {Count} previous scan(s) with same data for {Host} (hash={Hash})", duplicates.Count, hostname, contentHash);
            }

            // Create new scan snapshot with content hash
            var now = DateTime.UtcNow;
            // The snapshot records zero duration and identical start and end times because the
            // import has no scan timing of its own.
            var snapshot = new ScanSnapshot
            {
                DatabaseInstanceId = dbInst.Id,
                AgentVersion = "LMS-Import-2.5",
                ScanStartedAt = now,
                ScanCompletedAt = now,
                ScanDurationMs = 0,
                SnapshotHash = contentHash,
                RawDataJson = "{}",
                Status = ScanStatus.Completed,
            };
            _db.Snapshots.Add(snapshot);
            // This save produces snapshot.Id, which every feature, option and compliance row below
            // references.
            await _db.SaveChangesAsync();

            // Save detected features
            foreach (var f in result.DetectedFeatures)
            {
                // Check if this feature requires a paid option
                var matchedOption = result.RequiredOptions.Values.FirstOrDefault(o => o.TriggerFeatures.Contains(f.Name));
                // A feature maps to the first required option whose trigger list contains its
                // name. It needs a license only when it is in use and such an option exists, and a
                // usage count that does not parse as a long is stored as 0.
                _db.Features.Add(new DetectedFeature
                {
                    SnapshotId = snapshot.Id,
                    FeatureName = f.Name,
                    DetectedUsages = long.TryParse(f.UsageCount, out var usage) ? usage : 0,
                    CurrentlyUsed = f.IsUsed,
                    RequiresLicense = f.IsUsed && matchedOption is not null,
                    MappedOptionName = matchedOption?.OptionName,
                    MappedOptionPrice = matchedOption?.PricePerProcessor,
                });
            }
            await _db.SaveChangesAsync();

            // Save installed options from OPTIONS_PACKS_USAGE_STATISTICS
            foreach (var opt in result.InstalledOptions)
            {
                // An installed option counts as paid when it appears as a key in RequiredOptions,
                // and only then gets a per-processor price.
                var isPaid = result.RequiredOptions.ContainsKey(opt);
                _db.Options.Add(new DetectedOption
                {
                    SnapshotId = snapshot.Id,
                    OptionName = opt,
                    IsEnabled = true,
                    RequiresLicense = isPaid,
                    PricePerProcessor = isPaid ? result.RequiredOptions[opt].PricePerProcessor : null,
                });
            }
            await _db.SaveChangesAsync();

            // Save compliance result
            var procsRequired = result.ProcessorsRequired;
            // Every required option is priced against the full processor count; for example,
            // 23,000 per processor times 4 processors gives 92,000 exposure for that option, and
            // these sums make up the option exposure.
            var optionGaps = result.RequiredOptions.Values.Select(o => new { OptionName = o.OptionName, TriggerFeature = string.Join(", ", o.TriggerFeatures), PricePerProcessor = o.PricePerProcessor, ProcessorsAffected = procsRequired, TotalExposure = o.PricePerProcessor * procsRequired }).ToList();
            var optExposure = optionGaps.Sum(g => g.TotalExposure);
            var totalExposure = result.DatabaseExposureUSD + optExposure;
            // Thresholds are strict: a total of exactly 100,000 is Medium, 100,001 is High, and
            // anything above 500,000 is Critical.
            var exposureRisk = totalExposure > 500_000m ? RiskLevel.Critical : totalExposure > 100_000m ? RiskLevel.High : totalExposure > 10_000m ? RiskLevel.Medium : RiskLevel.Low;

            // Owned processors are recorded as 0, so the gap equals the required count. Compliance
            // is 100 only when nothing is required and total exposure is zero, otherwise 0.
            _db.ComplianceResults.Add(new ComplianceResult
            {
                SnapshotId = snapshot.Id,
                DatabaseInstanceId = dbInst.Id,
                PhysicalCores = host.PhysicalCores,
                EffectiveCores = host.PhysicalCores,
                CoreFactor = result.Platform?.Contains("SPARC", StringComparison.OrdinalIgnoreCase) == true ? 1.0m : 0.5m,
                ProcessorsRequired = procsRequired,
                ProcessorsOwned = 0,
                ProcessorGap = procsRequired,
                OptionsRequiredJson = System.Text.Json.JsonSerializer.Serialize(optionGaps.Select(g => g.OptionName)),
                OptionGapsJson = System.Text.Json.JsonSerializer.Serialize(optionGaps),
                DatabaseExposureUSD = result.DatabaseExposureUSD,
                OptionExposureUSD = optExposure,
                TotalExposureUSD = totalExposure,
                CompliancePercent = procsRequired == 0 && totalExposure == 0 ? 100m : 0m,
                RiskLevel = exposureRisk,
            });

            await _db.SaveChangesAsync();

            // Persist middleware entries
            if (result.MiddlewareEntries.Any())
            {
                // Remove existing middleware for this host
                _db.MiddlewareInstances.RemoveRange(_db.MiddlewareInstances.Where(m => m.HostId == host.Id));
                // The host's existing middleware is replaced only when the import contains
                // entries, so an import without middleware leaves older rows untouched.
                foreach (var mw in result.MiddlewareEntries)
                {
                    // Matching is on lowercase substrings in the order shown, so the first pattern
                    // wins. A name containing both "forms" and "weblogic" maps to WebLogic, and
                    // "http" catches any name containing that text.
                    var product = mw.ProductName.ToLower() switch
                    {
                        var p when p.Contains("weblogic") => MiddlewareProduct.WebLogic,
                        var p when p.Contains("forms") => MiddlewareProduct.OracleFormsServer,
                        var p when p.Contains("reports") => MiddlewareProduct.OracleReportsServer,
                        var p when p.Contains("soa") => MiddlewareProduct.SOASuite,
                        var p when p.Contains("service bus") || p.Contains("osb") => MiddlewareProduct.ServiceBus,
                        var p when p.Contains("http") || p.Contains("ohs") => MiddlewareProduct.OracleHTTPServer,
                        var p when p.Contains("coherence") => MiddlewareProduct.Coherence,
                        var p when p.Contains("odi") || p.Contains("data integrator") => MiddlewareProduct.ODI,
                        _ => MiddlewareProduct.Unknown,
                    };
                    // A status string is parsed case-insensitively into MiddlewareStatus, and a
                    // port of zero or less is stored as null. Exposure is price times required
                    // processors only when a price is given.
                    _db.MiddlewareInstances.Add(new MiddlewareInstance
                    {
                        HostId = host.Id,
                        Product = product,
                        ProductName = mw.ProductName,
                        Version = mw.Version,
                        InstallPath = mw.InstallPath,
                        Port = mw.Port > 0 ? mw.Port : null,
                        Status = Enum.TryParse<MiddlewareStatus>(mw.Status, true, out var st) ? st : MiddlewareStatus.Unknown,
                        DetectedEdition = mw.Edition,
                        EstimatedExposureUSD = mw.PricePerProcessor > 0 ? mw.PricePerProcessor * procsRequired : null,
                        ProcessorsRequired = procsRequired,
                        DiscoveryMethod = "LMS Import",
                    });
                }
                await _db.SaveChangesAsync();
            }

            // Persist Java installations
            if (result.JavaEntries.Any())
            {
                // Java licensing cost scales with the organization's employee count, defaulting to
                // 100 when the organization or its count is missing.
                var orgEmployeeCount = (await _db.Organizations.FindAsync(orgId))?.EmployeeCount ?? 100;
                // Remove existing Java for this host
                _db.JavaInstallations.RemoveRange(_db.JavaInstallations.Where(j => j.HostId == host.Id));
                // As with middleware, the host's Java rows are replaced only when this import
                // lists Java entries.
                foreach (var j in result.JavaEntries)
                {
                    // A licensed installation costs 180 per employee per year; for example, 250
                    // employees give 45,000, or 18,000 with the default count. Unlicensed ones
                    // cost 0, and the distribution is OracleJDK only when IsOracleJava is set.
                    _db.JavaInstallations.Add(new JavaInstallation
                    {
                        HostId = host.Id,
                        JavaVersion = j.JavaVersion,
                        JavaVendor = j.Vendor,
                        JavaHome = j.JavaHome,
                        MajorVersion = j.MajorVersion,
                        IsOracleJava = j.IsOracleJava,
                        RequiresLicense = j.RequiresLicense,
                        Distribution = j.IsOracleJava ? JavaDistribution.OracleJDK : JavaDistribution.OpenJDK,
                        Status = JavaInstallationStatus.Detected,
                        DiscoveryMethod = "LMS Import",
                        EstimatedAnnualCostUSD = j.RequiresLicense ? 180m * orgEmployeeCount : 0,
                        RemediationAdvice = j.RequiresLicense ? "Consider switching to OpenJDK/Temurin/Corretto" : null,
                    });
                }
                await _db.SaveChangesAsync();
            }

            _logger.LogInformation("LMS Import saved: Host={Host}, DB={DB}, Features={F}, Options={O}, Exposure=${E:N0}",
                hostname, dbName, result.DetectedFeatures.Count, result.RequiredOptions.Count, totalExposure);

            // Runs only after every stage has been saved, receiving the same exposure and risk
            // level that went into the compliance row.
            await RunPostImportPipelineAsync(orgId, hostname, totalExposure, exposureRisk);

            // Sockets fall back to the host's stored value when the parser reported none, matching
            // the update rule above. Per-option totals are recomputed from the processor count,
            // while the three exposure sums come straight from the parse result.
            return new LmsParseResultDto(
                result.Hostname, result.Platform, result.OracleVersion, result.Edition.ToString(),
                host.PhysicalCores, result.PhysicalSockets > 0 ? result.PhysicalSockets : host.PhysicalSockets,
                result.LogicalCpus, procsRequired,
                result.DetectedFeatures.Select(f => new DetectedFeatureDto(f.Name, f.IsUsed, f.UsageCount)).ToList(),
                result.RequiredOptions.Values.Select(o => new RequiredOptionDto(o.OptionName, o.PricePerProcessor, o.TriggerFeatures, o.PricePerProcessor * procsRequired)).ToList(),
                result.InstalledOptions, result.InstalledComponents,
                result.DatabaseExposureUSD, result.OptionExposureUSD, result.EstimatedExposureUSD);
        }
        catch (Exception ex) { _logger.LogError(ex, "LMS parse failed"); return null; }
    }
}
