/*
 * Turns one scan snapshot's raw JSON into stored host, database-instance, feature and option
 * records, runs the compliance engine on them, and records the outcome. ProcessScanAsync drives a
 * fixed sequence: ParseRawData builds a private ParsedRawScan, the host and instance are found or
 * created, the snapshot, features and options are saved, the engine result is stored, and then the
 * tenant's daily trend, alerts and an audit entry are written. Every step shares one DbContext and
 * calls SaveChangesAsync on its own, with no transaction around them here, so work saved before a
 * failing step stays saved. The order matters: the instance must exist before the snapshot is
 * linked to it, and the snapshot Id must be set before its features, options and result reference
 * it. Failures are caught and reported in the returned ProcessingResult rather than thrown.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaVan.Core.Entities;
using LordaVan.Core.Enums;
using LordaVan.Core.Interfaces;
using LordaVan.Infrastructure.Data;

namespace LordaVan.Infrastructure.Services;

/// <summary>
/// Orquestrador do processamento de scans.
/// Consome snapshot opaco e chama o motor de conformidade.
/// </summary>
public sealed class ScanProcessingService
{
    /// <summary>
    /// Shared context for every step; entities loaded without AsNoTracking are changed in place and
    /// written by the next SaveChangesAsync.
    /// </summary>
    private readonly LordaVanDbContext _db;
    private readonly IComplianceEngine _engine;
    private readonly ILogger<ScanProcessingService> _logger;
    private readonly AuditLogService _auditLog;

    /// <summary>
    /// Static, so one options instance is reused by every call to ParseRawData.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new()
    {
        PropertyNameCaseInsensitive = true
    };

    /// <summary>
    /// The audit log service is only used at the end of a successful run, after the trend and
    /// alerts have been saved.
    /// </summary>
    public ScanProcessingService(
        LordaVanDbContext db,
        IComplianceEngine engine,
        ILogger<ScanProcessingService> logger,
        AuditLogService auditLog)
    {
        _db = db;
        _engine = engine;
        _logger = logger;
        _auditLog = auditLog;
    }

    // ─── Processing Pipeline ─────────────────────────────────────────

    public async Task<ProcessingResult> ProcessScanAsync(
        ScanSnapshot snapshot, Guid tenantId, CancellationToken ct)
    {
        // Success stays false on every path except the end of the try block, so any early return
        // or exception is reported as a failure.
        var result = new ProcessingResult { SnapshotId = snapshot.Id };
        // Times the whole pipeline; the early return on a parse failure does not assign
        // ProcessingTimeMs.
        var sw = Stopwatch.StartNew();

        try
        {
            _logger.LogInformation(
                "Processing scan {Id}: parsing raw data...", snapshot.Id);

            // 1. Parse raw JSON
            var parsed = ParseRawData(snapshot.RawDataJson);
            // Null when the raw JSON is empty, exactly "{}", or cannot be deserialized; no host or
            // database is touched in that case.
            if (parsed is null)
            {
                result.Error = "Failed to parse raw scan data";
                _logger.LogError("Parse failed for snapshot {Id}", snapshot.Id);
                return result;
            }

            // 2. Find or create host (EnvironmentId = default environment for tenant)
            var host = await FindOrCreateHostAsync(parsed, tenantId, ct);
            result.HostId = host.Id;

            // 3. Find or create DatabaseInstance
            var database = await FindOrCreateDatabaseAsync(parsed, host, snapshot, ct);
            result.DatabaseId = database.Id;
            // Set before the snapshot is saved below, so the stored snapshot carries the link to
            // its instance.
            snapshot.DatabaseInstanceId = database.Id;

            // 4. Save snapshot
            if (snapshot.Id == Guid.Empty || !await _db.Snapshots.AnyAsync(s => s.Id == snapshot.Id, ct))
            {
                // Reached when the Id is empty or no stored snapshot has this Id; Add tracks it as
                // new so SaveChangesAsync inserts it.
                _db.Snapshots.Add(snapshot);
                await _db.SaveChangesAsync(ct);
                // Logs at most the first 20 characters of the hash; Math.Min keeps the range valid
                // for shorter hashes, e.g. a 64-character hash logs 20 characters and a
                // 12-character hash logs all 12.
                _logger.LogInformation(
                    "Snapshot saved: {Id} (hash: {Hash})", snapshot.Id, snapshot.SnapshotHash[..Math.Min(20, snapshot.SnapshotHash.Length)]);
            }
            else
            {
                // Already stored: this flushes tracked changes, which includes the
                // DatabaseInstanceId set above only if this snapshot object is tracked by this
                // context.
                await _db.SaveChangesAsync(ct);
            }

            // 5. Save detected features
            var features = await SaveFeaturesAsync(parsed, snapshot, database, ct);
            result.FeaturesDetected = features.Count;
            // FeaturesActive counts only features whose CURRENTLY_USED column parsed as TRUE.
            result.FeaturesActive = features.Count(f => f.CurrentlyUsed);

            // 5b. Save detected options ('TRUE'/'FALSE' values)
            var options = await SaveOptionsAsync(parsed, snapshot, database, ct);
            result.OptionsDetected = options.Count;

            // 6. Load entitlements for this tenant
            var entitlements = await _db.Entitlements
                .AsNoTracking()
                .Where(e => e.OrganizationId == tenantId)
                .ToListAsync(ct);

            // 7. Load core factors
            var coreFactors = await _db.CoreFactors.AsNoTracking().ToListAsync(ct);

            // 8. Run compliance engine
            _logger.LogInformation(
                "Running ComplianceEngine for {Db} on {Host} ({Cores}c, {Edition})...",
                database.InstanceName, host.Hostname, host.PhysicalCores, database.Edition);

            // Entitlements are limited to this tenant, while core factors are loaded without any
            // filter.
            var complianceResult = _engine.Calculate(
                snapshot,
                host,
                database,
                entitlements,
                coreFactors);

            // Links the result to the instance and snapshot before it is inserted, so the trend
            // query below can group it by database.
            complianceResult.DatabaseInstanceId = database.Id;
            complianceResult.SnapshotId = snapshot.Id;
            _db.ComplianceResults.Add(complianceResult);
            await _db.SaveChangesAsync(ct);

            result.ComplianceResultId = complianceResult.Id;
            // The engine's processor count can be fractional and is rounded up, e.g. 3.25 becomes
            // 4 while 4.0 stays 4.
            result.ProcessorsRequired = (int)Math.Ceiling(complianceResult.ProcessorsRequired);
            result.ProcessorsOwned = complianceResult.ProcessorsOwned;
            result.TotalExposureUSD = complianceResult.TotalExposureUSD;
            result.CompliancePercent = complianceResult.CompliancePercent;
            // Stored as the enum member's name.
            result.RiskLevel = complianceResult.RiskLevel.ToString();

            // 9. Update trend
            await UpdateTrendAsync(tenantId, complianceResult, ct);

            // 10. Generate alerts
            await GenerateAlertsAsync(tenantId, database, complianceResult, ct);

            // 11. Calculate totals per tenant for audit log
            var exposureMw = await _db.MiddlewareInstances
                .Where(m => m.Host.Environment.OrganizationId == tenantId)
                .Select(m => m.EstimatedExposureUSD ?? 0)
                .ToListAsync(ct);
            var exposureVm = await _db.JavaInstallations
                .Where(j => j.Host.Environment.OrganizationId == tenantId && j.RequiresLicense)
                .Select(j => j.EstimatedAnnualCostUSD ?? 0)
                .ToListAsync(ct);
            // Adds tenant-wide middleware exposure and the annual cost of Java installations that
            // require a licence to this one result's exposure; null estimates count as 0, e.g.
            // 1,000 + 300 + 50 = 1,350.
            decimal totalExp = complianceResult.TotalExposureUSD + exposureMw.Sum() + exposureVm.Sum();

            // Written after the trend and alerts, so a failure in either of those means no audit
            // entry for this run.
            await _auditLog.LogAsync(
                tenantId,
                AuditAction.EngineMatrixAnalysed,
                $"LMS Import completed for {host.Hostname}. Exposure: ${totalExp:N0}, Risk: {complianceResult.RiskLevel}",
                "Local User",
                "ComplianceResult",
                complianceResult.Id,
                ct: ct);

            sw.Stop();
            result.ProcessingTimeMs = (int)sw.ElapsedMilliseconds;
            // Only reached once every step, including the audit write, has finished without
            // throwing.
            result.Success = true;

            _logger.LogInformation(
                "✅ Scan processed in {Ms}ms: {Db}@{Host} → Risk={Risk}, Exposure=${Exposure:N0}, Processors={Req}/{Own} (gap={Gap})",
                sw.ElapsedMilliseconds,
                database.InstanceName, host.Hostname,
                complianceResult.RiskLevel,
                complianceResult.TotalExposureUSD,
                complianceResult.ProcessorsRequired, complianceResult.ProcessorsOwned,
                complianceResult.ProcessorGap);
        }
        catch (Exception ex)
        {
            // Catches any exception from any step, including cancellation through ct, which is
            // reported in Error instead of being rethrown; entities added but not yet saved remain
            // in the context's change tracker.
            sw.Stop();
            result.Error = ex.Message;
            result.ProcessingTimeMs = (int)sw.ElapsedMilliseconds;
            _logger.LogError(ex,
                "❌ Scan processing failed for {Id}: {Message}",
                snapshot.Id, ex.Message);
        }

        // The caller learns the outcome only from Success and Error on this object.
        return result;
    }

    // ─── Raw JSON Parser ─────────────────────────────────────────────

    private ParsedRawScan? ParseRawData(string rawJson)
    {
        // Empty input or a literal empty object counts as no data, which the caller reports as a
        // parse failure.
        if (string.IsNullOrEmpty(rawJson) || rawJson == "{}")
            return null;

        try
        {
            // The top level must be a JSON object whose sections are arrays of row objects; a
            // non-object root makes Deserialize throw, which the catch below turns into null.
            var root = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(rawJson, JsonOpts);
            if (root is null) return null;

            var parsed = new ParsedRawScan();

            // ── version: [{ BANNER: "Oracle Database 19c Enterprise Edition..." }]
            if (root.TryGetValue("version", out var versionEl))
            {
                // Only the first row is used; BANNER is preferred over BANNER_FULL, and a missing
                // banner becomes an empty string, which DetectEdition maps to EnterpriseEdition
                // and ExtractVersion to "Unknown".
                var rows = ParseRows(versionEl);
                if (rows.Count > 0)
                {
                    var banner = Get(rows[0], "BANNER") ?? Get(rows[0], "BANNER_FULL") ?? "";
                    parsed.Banner = banner;
                    parsed.Edition = DetectEdition(banner);
                    parsed.Version = ExtractVersion(banner);
                }
            }

            // ── instance: [{ INSTANCE_NAME, HOST_NAME }]
            if (root.TryGetValue("instance", out var instanceEl))
            {
                var rows = ParseRows(instanceEl);
                if (rows.Count > 0)
                {
                    // Either value may stay null; FindOrCreateHostAsync and
                    // FindOrCreateDatabaseAsync fall back between these and the database name.
                    parsed.InstanceName = Get(rows[0], "INSTANCE_NAME");
                    parsed.InstanceHostName = Get(rows[0], "HOST_NAME");
                }
            }

            // ── database: [{ NAME, DB_UNIQUE_NAME, PLATFORM_NAME, DATABASE_ROLE, DATAGUARD_BROKER }]
            if (root.TryGetValue("database", out var dbEl))
            {
                var rows = ParseRows(dbEl);
                if (rows.Count > 0)
                {
                    // DatabaseUniqueName is preferred over DatabaseName when the instance record
                    // is named.
                    parsed.DatabaseName = Get(rows[0], "NAME");
                    parsed.DatabaseUniqueName = Get(rows[0], "DB_UNIQUE_NAME");
                    parsed.PlatformName = Get(rows[0], "PLATFORM_NAME");
                    parsed.DatabaseRole = Get(rows[0], "DATABASE_ROLE");
                    parsed.DataGuardBroker = Get(rows[0], "DATAGUARD_BROKER");
                }
            }

            // ── osstat: [{ STAT_NAME, VALUE }]
            if (root.TryGetValue("osstat", out var osstatEl))
            {
                // Each row is one STAT_NAME/VALUE pair; unknown names are ignored, a repeated name
                // keeps the last value, and a non-integer VALUE gives 0.
                foreach (var row in ParseRows(osstatEl))
                {
                    var stat = Get(row, "STAT_NAME");
                    var val = GetInt(row, "VALUE");
                    switch (stat)
                    {
                        case "NUM_CPUS": parsed.LogicalProcessors = val; break;
                        case "NUM_CPU_CORES": parsed.PhysicalCores = val; break;
                        case "NUM_CPU_SOCKETS": parsed.Sockets = val; break;
                        // Read as long because a byte count above about 2.1 billion, roughly 2
                        // GiB, does not fit in an int.
                        case "PHYSICAL_MEMORY_BYTES": parsed.PhysicalMemoryBytes = GetLong(row, "VALUE"); break;
                    }
                }
            }

            // ── license: [{ CPU_CORE_COUNT_CURRENT, CPU_SOCKET_COUNT_CURRENT }]
            if (root.TryGetValue("license", out var licEl))
            {
                var rows = ParseRows(licEl);
                if (rows.Count > 0)
                {
                    // The license section fills cores and sockets only when osstat left them at 0,
                    // while the session counts are always taken from here.
                    if (parsed.PhysicalCores == 0)
                        parsed.PhysicalCores = GetInt(rows[0], "CPU_CORE_COUNT_CURRENT");
                    if (parsed.Sockets == 0)
                        parsed.Sockets = GetInt(rows[0], "CPU_SOCKET_COUNT_CURRENT");
                    parsed.SessionsCurrent = GetInt(rows[0], "SESSIONS_CURRENT");
                    parsed.SessionsHighwater = GetInt(rows[0], "SESSIONS_HIGHWATER");
                }
            }

            // ── features: [{ NAME, DETECTED_USAGES, CURRENTLY_USED, FIRST_USAGE_DATE, LAST_USAGE_DATE, DESCRIPTION }] ──
            if (root.TryGetValue("features", out var featEl))
            {
                // CurrentlyUsed is true only for the text TRUE in any case; rows with a missing or
                // empty NAME are dropped, and the dates stay as text until SaveFeaturesAsync
                // parses them.
                parsed.Features = ParseRows(featEl).Select(r => new ParsedFeature
                {
                    Name = Get(r, "NAME") ?? "",
                    DetectedUsages = GetInt(r, "DETECTED_USAGES"),
                    CurrentlyUsed = Get(r, "CURRENTLY_USED")?.Equals("TRUE", StringComparison.OrdinalIgnoreCase) == true,
                    FirstUsageDate = Get(r, "FIRST_USAGE_DATE"),
                    LastUsageDate = Get(r, "LAST_USAGE_DATE"),
                    Description = Get(r, "DESCRIPTION")
                }).Where(f => !string.IsNullOrEmpty(f.Name)).ToList();
            }

            // ── options: [{ PARAMETER, VALUE }] ('TRUE'/'FALSE') ───
            if (root.TryGetValue("options", out var optEl))
            {
                // A missing VALUE defaults to "FALSE", so such an option is stored as disabled.
                parsed.Options = ParseRows(optEl).Select(r => new ParsedOption
                {
                    Name = Get(r, "PARAMETER") ?? "",
                    Value = Get(r, "VALUE") ?? "FALSE"
                }).Where(o => !string.IsNullOrEmpty(o.Name)).ToList();
            }

            // ── rac_instances: [{ INSTANCE_NAME, THREAD#, NODE_NAME }] ─
            if (root.TryGetValue("rac_instances", out var racEl))
            {
                var rows = ParseRows(racEl);
                // More than one row counts as RAC; a single row gives IsRac false with a count of
                // 1, and an empty array gives 0.
                parsed.IsRac = rows.Count > 1;
                parsed.RacInstanceCount = rows.Count;
            }

            // ── parameters: [{ NAME, VALUE }] ─────────────────────
            if (root.TryGetValue("parameters", out var paramsEl))
            {
                foreach (var row in ParseRows(paramsEl))
                {
                    var name = Get(row, "NAME");
                    // Exact, case-sensitive match on the parameter name; if several rows match,
                    // the last one wins.
                    if (name == "control_management_pack_access")
                    {
                        parsed.ManagementPackAccess = Get(row, "VALUE");
                    }
                }
            }

            // ── patches: [{ PATCH_ID, VERSION, DESCRIPTION, ACTION_TIME, STATUS }]
            if (root.TryGetValue("patches", out var patchesEl))
            {
                var rows = ParseRows(patchesEl);
                if (rows.Count > 0)
                {
                    // The first row is taken as the latest patch, so this depends on the order of
                    // the rows in the JSON.
                    parsed.LatestPatchId = Get(rows[0], "PATCH_ID");
                    parsed.LatestPatchDesc = Get(rows[0], "DESCRIPTION");
                    parsed.LatestPatchDate = Get(rows[0], "ACTION_TIME");
                }
            }

            // Fallback: if no core count from OS, estimate from CPU count
            if (parsed.PhysicalCores == 0 && parsed.LogicalProcessors > 0)
                parsed.PhysicalCores = parsed.LogicalProcessors;

            // Fallback: sockets from cores (assume 8 cores/socket typical)
            if (parsed.Sockets == 0 && parsed.PhysicalCores > 0)
                parsed.Sockets = Math.Max(1, parsed.PhysicalCores / 8);

            // The fallbacks above run before returning: with 16 logical CPUs and no core count,
            // cores become 16 and sockets 16 / 8 = 2; with 4 or 12 cores, integer division gives 0
            // or 1, and Math.Max keeps sockets at 1.
            return parsed;
        }
        catch (Exception ex)
        {
            // Any failure while reading the JSON is logged and turned into null, so
            // ProcessScanAsync stops before touching the database.
            _logger.LogError(ex, "Failed to parse raw scan JSON: {Message}", ex.Message);
            return null;
        }
    }

    // ─── FindOrCreate Host (default environment) ─────────────────────

    private async Task<DiscoveredHost> FindOrCreateHostAsync(
        ParsedRawScan parsed, Guid tenantId, CancellationToken ct)
    {
        // Hosts that report neither a host name nor an instance name all share the name "unknown"
        // within the environment.
        var hostname = parsed.InstanceHostName ?? parsed.InstanceName ?? "unknown";

        // Get or create default environment for tenant
        var environment = await _db.Environments.FirstOrDefaultAsync(e => e.OrganizationId == tenantId, ct);
        // Uses the first environment found for the tenant, which is not necessarily one named
        // Default; a new one is saved at once so the host lookup and insert below can refer to it.
        if (environment is null)
        {
            environment = new Core.Entities.Environment
            {
                OrganizationId = tenantId,
                Name = "Default",
                Type = EnvironmentType.Production
            };
            _db.Environments.Add(environment);
            await _db.SaveChangesAsync(ct);
        }

        // A host is identified by its exact name within that environment.
        var host = await _db.Hosts
            .FirstOrDefaultAsync(h => h.Hostname == hostname && h.EnvironmentId == environment.Id, ct);

        if (host is not null)
        {
            // Cores and sockets are overwritten even when the scan yields 0, while the operating
            // system is kept if the scan has no platform name.
            host.PhysicalCores = parsed.PhysicalCores;
            host.PhysicalSockets = parsed.Sockets;
            host.OperatingSystem = parsed.PlatformName ?? host.OperatingSystem;
            host.LastSeenAt = DateTime.UtcNow;

            _logger.LogDebug("Updated existing host: {Host}", hostname);
        }
        else
        {
            host = new DiscoveredHost
            {
                Hostname = hostname,
                EnvironmentId = environment.Id,
                PhysicalCores = parsed.PhysicalCores,
                PhysicalSockets = parsed.Sockets,
                OperatingSystem = parsed.PlatformName ?? "Unknown",
                LastSeenAt = DateTime.UtcNow
            };
            _db.Hosts.Add(host);

            _logger.LogInformation("Created new host: {Host} ({Cores}c/{Sockets}s)",
                hostname, parsed.PhysicalCores, parsed.Sockets);
        }

        // One save covers both the update and the insert; the caller reads host.Id right after
        // this returns.
        await _db.SaveChangesAsync(ct);
        return host;
    }

    // ─── FindOrCreate Database ───────────────────────────────────────

    private async Task<OracleDatabaseInstance> FindOrCreateDatabaseAsync(
        ParsedRawScan parsed, DiscoveredHost host, ScanSnapshot snapshot, CancellationToken ct)
    {
        // The instance name is the lookup key, with the database name and then "UNKNOWN" as
        // fallbacks.
        var instanceName = parsed.InstanceName ?? parsed.DatabaseName ?? "UNKNOWN";

        // An instance is identified by its name within its host.
        var database = await _db.DatabaseInstances
            .FirstOrDefaultAsync(d => d.InstanceName == instanceName && d.HostId == host.Id, ct);

        if (database is not null)
        {
            // Edition is always replaced, while Version and DatabaseName keep their stored values
            // when the scan has none.
            database.Edition = parsed.Edition;
            database.Version = parsed.Version ?? database.Version;
            database.DatabaseName = parsed.DatabaseUniqueName ?? database.DatabaseName;
            // True when the role contains STANDBY in any case, e.g. "PHYSICAL STANDBY"; "PRIMARY"
            // or a missing role gives false.
            database.IsDataGuard = parsed.DatabaseRole?.Contains("STANDBY", StringComparison.OrdinalIgnoreCase) == true;

            _logger.LogDebug("Updated existing database: {Db}", instanceName);
        }
        else
        {
            // Sets the Host navigation as well as HostId, so the engine receives an instance whose
            // host is already attached.
            database = new OracleDatabaseInstance
            {
                HostId = host.Id,
                Host = host,
                InstanceName = instanceName,
                Edition = parsed.Edition,
                Version = parsed.Version ?? "Unknown",
                DatabaseName = parsed.DatabaseUniqueName ?? parsed.DatabaseName ?? instanceName,
                IsDataGuard = parsed.DatabaseRole?.Contains("STANDBY", StringComparison.OrdinalIgnoreCase) == true
            };
            _db.DatabaseInstances.Add(database);

            _logger.LogInformation("Created new database: {Db} ({Edition} {Version})",
                instanceName, parsed.Edition, parsed.Version);
        }

        // Saved here so database.Id can be linked to the snapshot by the caller.
        await _db.SaveChangesAsync(ct);
        return database;
    }

    // ─── Save Detected Options ───────────────────────────────────────

    private async Task<List<DetectedOption>> SaveOptionsAsync(
        ParsedRawScan parsed, ScanSnapshot snapshot,
        OracleDatabaseInstance database, CancellationToken ct)
    {
        // Removes the options already stored for this snapshot, so reprocessing the same snapshot
        // replaces them instead of duplicating them; the removal and the inserts are committed by
        // the same SaveChangesAsync.
        var existing = await _db.Options
            .Where(o => o.SnapshotId == snapshot.Id)
            .ToListAsync(ct);
        _db.Options.RemoveRange(existing);

        // IsEnabled is true only for the text TRUE in any case; every other value, including the
        // "FALSE" default, is disabled.
        var options = parsed.Options.Select(po => new DetectedOption
        {
            SnapshotId = snapshot.Id,
            OptionName = po.Name,
            IsEnabled = po.Value.Equals("TRUE", StringComparison.OrdinalIgnoreCase)
        }).ToList();

        _db.Options.AddRange(options);
        await _db.SaveChangesAsync(ct);

        return options;
    }

    // ─── Save Detected Features ──────────────────────────────────────

    private async Task<List<DetectedFeature>> SaveFeaturesAsync(
        ParsedRawScan parsed, ScanSnapshot snapshot,
        OracleDatabaseInstance database, CancellationToken ct)
    {
        // Same replace pattern as SaveOptionsAsync: the snapshot's stored features are removed and
        // the new set is added in one save.
        var existing = await _db.Features
            .Where(f => f.SnapshotId == snapshot.Id)
            .ToListAsync(ct);
        _db.Features.RemoveRange(existing);

        var features = new List<DetectedFeature>();

        foreach (var pf in parsed.Features)
        {
            // Dates are parsed with DateTime.TryParse under the current culture; null or
            // unparseable text gives a null date instead of an error.
            var feature = new DetectedFeature
            {
                SnapshotId = snapshot.Id,
                FeatureName = pf.Name,
                DetectedUsages = pf.DetectedUsages,
                CurrentlyUsed = pf.CurrentlyUsed,
                FirstUsageDate = DateTime.TryParse(pf.FirstUsageDate, out var fd) ? fd : (DateTime?)null,
                LastUsageDate = DateTime.TryParse(pf.LastUsageDate, out var ld) ? ld : (DateTime?)null
            };

            features.Add(feature);
        }

        _db.Features.AddRange(features);
        await _db.SaveChangesAsync(ct);

        _logger.LogDebug("Saved {Total} features ({Active} currently active)",
            features.Count, features.Count(f => f.CurrentlyUsed));


        return features;
    }

    // ─── Trend Update ────────────────────────────────────────────────

    private async Task UpdateTrendAsync(Guid tenantId, ComplianceResult result, CancellationToken ct)
    {
        // One trend row per tenant per UTC calendar day; each scan processed on the same day
        // overwrites that day's figures.
        var today = DateTime.UtcNow.Date;

        // Loaded with tracking so that the field updates below are written by the final
        // SaveChangesAsync.
        var trend = await _db.Trends
            .FirstOrDefaultAsync(t => t.OrganizationId == tenantId && t.Date == today, ct);

        // Latest result per database of the tenant
        var complianceResults = await _db.ComplianceResults
            .AsNoTracking()
            .Where(r => r.DatabaseInstance.Host.Environment.OrganizationId == tenantId)
            .GroupBy(r => r.DatabaseInstanceId)
            .Select(g => g.OrderByDescending(r => r.CalculatedAt).First())
            .ToListAsync(ct);

        // Totais acumulados por tenant
        var exposureMw = await _db.MiddlewareInstances
            .AsNoTracking()
            .Where(m => m.Host.Environment.OrganizationId == tenantId)
            .Select(m => m.EstimatedExposureUSD ?? 0)
            .ToListAsync(ct);
        // Java installations count only when RequiresLicense is set, and a null cost counts as 0.
        var exposureVm = await _db.JavaInstallations
            .AsNoTracking()
            .Where(j => j.Host.Environment.OrganizationId == tenantId && j.RequiresLicense)
            .Select(j => j.EstimatedAnnualCostUSD ?? 0)
            .ToListAsync(ct);

        // The figures cover only the newest result per database instance, ordered by CalculatedAt;
        // the result saved by the caller is included when it is the newest for its instance.
        var exposureDb = complianceResults.Sum(c => c.DatabaseExposureUSD);
        var exposureOptions = complianceResults.Sum(c => c.OptionExposureUSD);
        // Sums database and option exposure rather than each result's TotalExposureUSD, then adds
        // middleware and Java, e.g. 1,000 + 200 + 300 + 50 = 1,550.
        var totalExp = exposureDb + exposureOptions + exposureMw.Sum() + exposureVm.Sum();
        // A plain average across databases, e.g. 80 and 100 give 90; with no results, the tenant
        // counts as 100 percent compliant.
        var compliancePct = complianceResults.Any() 
            ? complianceResults.Average(c => c.CompliancePercent) 
            : 100;
        // A database counts as compliant only when its exposure is exactly zero and it has no
        // processor gap.
        var compliantCount = complianceResults.Count(c => 
            c.TotalExposureUSD == decimal.Zero && c.ProcessorGap == 0);
        // Max compares the enum's underlying values; with no results, Low is used.
        var highestRisk = complianceResults.Any() 
            ? complianceResults.Max(c => c.RiskLevel) 
            : RiskLevel.Low;

        var serverCount = await _db.Hosts
            .CountAsync(h => h.Environment.OrganizationId == tenantId, ct);

        // The most recent trend strictly before today is the baseline for the deltas, e.g. 2,000
        // then 1,550 gives -450; with no earlier trend, both deltas are null.
        var prev = await _db.Trends
            .AsNoTracking()
            .Where(t => t.OrganizationId == tenantId && t.Date < today)
            .OrderByDescending(t => t.Date)
            .FirstOrDefaultAsync(ct);

        // The update and create branches set the same fields, so a new trend field has to be added
        // to both.
        if (trend is not null)
        {
            trend.TotalServers = serverCount;
            trend.TotalExposureUSD = totalExp;
            trend.DatabaseExposureUSD = exposureDb;
            trend.OptionExposureUSD = exposureOptions;
            trend.OverallCompliancePercent = compliancePct;
            trend.TotalDatabases = complianceResults.Count;
            trend.CompliantDatabases = compliantCount;
            trend.NonCompliantDatabases = complianceResults.Count - compliantCount;
            trend.HighestRisk = highestRisk;
            trend.CriticalCount = complianceResults.Count(c => c.RiskLevel == RiskLevel.Critical);
            trend.HighCount = complianceResults.Count(c => c.RiskLevel == RiskLevel.High);
            trend.MediumCount = complianceResults.Count(c => c.RiskLevel == RiskLevel.Medium);
            trend.LowCount = complianceResults.Count(c => c.RiskLevel == RiskLevel.Low);
            trend.ExposureDeltaUSD = prev is null ? null : totalExp - prev.TotalExposureUSD;
            trend.ComplianceDelta = prev is null ? null : compliancePct - prev.OverallCompliancePercent;
        }
        else
        {
            trend = new ComplianceTrend
            {
                OrganizationId = tenantId,
                Date = today,
                TotalServers = serverCount,
                TotalExposureUSD = totalExp,
                DatabaseExposureUSD = exposureDb,
                OptionExposureUSD = exposureOptions,
                OverallCompliancePercent = compliancePct,
                TotalDatabases = complianceResults.Count,
                CompliantDatabases = compliantCount,
                NonCompliantDatabases = complianceResults.Count - compliantCount,
                HighestRisk = highestRisk,
                CriticalCount = complianceResults.Count(c => c.RiskLevel == RiskLevel.Critical),
                HighCount = complianceResults.Count(c => c.RiskLevel == RiskLevel.High),
                MediumCount = complianceResults.Count(c => c.RiskLevel == RiskLevel.Medium),
                LowCount = complianceResults.Count(c => c.RiskLevel == RiskLevel.Low),
                ExposureDeltaUSD = prev is null ? null : totalExp - prev.TotalExposureUSD,
                ComplianceDelta = prev is null ? null : compliancePct - prev.OverallCompliancePercent
            };
            _db.Trends.Add(trend);
        }

        // Commits either the updated row or the new row for today.
        await _db.SaveChangesAsync(ct);
    }

    // ─── Alert Generation ────────────────────────────────────────────

    private async Task GenerateAlertsAsync(
        Guid tenantId, OracleDatabaseInstance database,
        ComplianceResult result, CancellationToken ct)
    {
        // Critical exposure
        if (result.RiskLevel == RiskLevel.Critical)
        {
            // At most one open alert per tenant, type and instance: a matching alert that is not
            // dismissed suppresses a new one, while a dismissed one does not.
            var existing = await _db.Alerts.AnyAsync(a =>
                a.OrganizationId == tenantId &&
                a.Type == Core.Enums.AlertType.CriticalExposure &&
                a.DatabaseInstanceId == database.Id &&
                !a.IsDismissed, ct);

            if (!existing)
            {
                _db.Alerts.Add(new ComplianceAlert
                {
                    OrganizationId = tenantId,
                    Severity = Core.Enums.AlertSeverity.Critical,
                    Type = Core.Enums.AlertType.CriticalExposure,
                    Title = $"Critical compliance risk: {database.InstanceName}",
                    Message = $"Database {database.InstanceName} has ${result.TotalExposureUSD:N0} " +
                              $"exposure ({result.ProcessorGap} processor gap). Immediate action required.",
                    DatabaseInstanceId = database.Id
                });
            }
        }

        // Unlicensed features
        var unlicensedOptionCount = JsonDocument.Parse(result.OptionGapsJson).RootElement.GetArrayLength();

        // The count is the number of elements in OptionGapsJson; text that is not valid JSON makes
        // Parse throw and a non-array root makes GetArrayLength throw, and either is caught in
        // ProcessScanAsync.
        if (unlicensedOptionCount > 0)
        {
            var existing = await _db.Alerts.AnyAsync(a =>
                a.OrganizationId == tenantId &&
                a.Type == Core.Enums.AlertType.UnlicensedFeature &&
                a.DatabaseInstanceId == database.Id &&
                !a.IsDismissed, ct);

            if (!existing)
            {
                // The message combines the gap count with the result's option exposure.
                _db.Alerts.Add(new ComplianceAlert
                {
                    OrganizationId = tenantId,
                    Severity = Core.Enums.AlertSeverity.High,
                    Type = Core.Enums.AlertType.UnlicensedFeature,
                    Title = $"Unlicensed features detected: {database.InstanceName}",
                    Message = $"{unlicensedOptionCount} Oracle option(s)/pack(s) are in use " +
                              $"without proper licensing (${result.OptionExposureUSD:N0} exposure).",
                    DatabaseInstanceId = database.Id
                });
            }
        }

        // VMware warning
        if (result.VmwareWarning)
        {
            // Raised whenever the engine flags the VMware condition, with the same open-alert
            // check as the other alert types.
            var existing = await _db.Alerts.AnyAsync(a =>
                a.OrganizationId == tenantId &&
                a.Type == Core.Enums.AlertType.VmwareTrap &&
                a.DatabaseInstanceId == database.Id &&
                !a.IsDismissed, ct);

            if (!existing)
            {
                _db.Alerts.Add(new ComplianceAlert
                {
                    OrganizationId = tenantId,
                    Severity = Core.Enums.AlertSeverity.High,
                    Type = Core.Enums.AlertType.VmwareTrap,
                    Title = $"VMware licensing trap: {database.InstanceName}",
                    Message = "Oracle requires licensing ALL physical cores on the ESXi host, not just vCPUs. " +
                              "Consider hard partitioning or OVM.",
                    DatabaseInstanceId = database.Id
                });
            }
        }

        // One save for any alerts added above; when none were added, nothing new is written.
        await _db.SaveChangesAsync(ct);
    }

    // ─── Edition Detection ───────────────────────────────────────────

    private static OracleEdition DetectEdition(string banner)
    {
        // The order of the checks matters: ENTERPRISE wins first, and the Standard Edition 2 forms
        // are tested before plain STANDARD because they contain it, e.g. "Standard Edition 2
        // Release 19.0.0.0.0" gives StandardEdition2. A banner that matches nothing, including an
        // empty one, defaults to EnterpriseEdition.
        var upper = banner.ToUpperInvariant();
        if (upper.Contains("ENTERPRISE")) return OracleEdition.EnterpriseEdition;
        if (upper.Contains("STANDARD EDITION 2") || upper.Contains("STANDARD EDITION TWO") || upper.Contains("SE2")) return OracleEdition.StandardEdition2;
        if (upper.Contains("STANDARD")) return OracleEdition.StandardEdition;
        if (upper.Contains("EXPRESS") || upper.Contains("XE")) return OracleEdition.Express;
        if (upper.Contains("PERSONAL")) return OracleEdition.PersonalEdition;
        return OracleEdition.EnterpriseEdition;
    }

    private static string ExtractVersion(string banner)
    {
        // Takes the first run of digits, a dot, digits and any further dots or digits, e.g.
        // "Release 11.2.0.4.0 - 64bit" gives "11.2.0.4.0"; text like "19c" has no dot and does not
        // match.
        var match = Regex.Match(banner, @"(\d+\.\d+[\.\d]*)");
        return match.Success ? match.Value : "Unknown";
    }

    // ─── JSON Helpers ────────────────────────────────────────────────

    private static List<Dictionary<string, string?>> ParseRows(JsonElement element)
    {
        // Anything other than an array gives an empty list, and array elements that are not
        // objects are skipped.
        var rows = new List<Dictionary<string, string?>>();
        if (element.ValueKind != JsonValueKind.Array) return rows;

        foreach (var el in element.EnumerateArray())
        {
            if (el.ValueKind == JsonValueKind.Object)
            {
                // Keys are matched case-insensitively, so "banner" and "BANNER" both work; a
                // repeated key keeps its last value.
                var dict = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
                foreach (var prop in el.EnumerateObject())
                    dict[prop.Name] = prop.Value.ValueKind == JsonValueKind.Null
                        ? null : prop.Value.ToString();
                rows.Add(dict);
            }
        }
        return rows;
    }

    /// <summary>
    /// A missing key and a JSON null both give null.
    /// </summary>
    private static string? Get(Dictionary<string, string?> row, string key) =>
        row.TryGetValue(key, out var v) ? v : null;

    /// <summary>
    /// A missing key, a null, a non-integer such as "12.5" or a value out of int range all give 0,
    /// while "12" gives 12.
    /// </summary>
    private static int GetInt(Dictionary<string, string?> row, string key) =>
        row.TryGetValue(key, out var v) && int.TryParse(v, out var n) ? n : 0;

    /// <summary>
    /// Same rules as GetInt but with the long range, used for memory byte counts.
    /// </summary>
    private static long GetLong(Dictionary<string, string?> row, string key) =>
        row.TryGetValue(key, out var v) && long.TryParse(v, out var n) ? n : 0;

    // ─── Internal Types ──────────────────────────────────────────────

    private sealed class ParsedRawScan
    {
        /// <summary>
        /// Filled only by ParseRawData: numbers stay 0 and strings stay null when their section or
        /// column is absent.
        /// </summary>
        public string? Banner { get; set; }
        public OracleEdition Edition { get; set; }
        public string? Version { get; set; }
        public string? InstanceName { get; set; }
        public string? InstanceHostName { get; set; }
        public string? DatabaseName { get; set; }
        public string? DatabaseUniqueName { get; set; }
        public string? PlatformName { get; set; }
        public string? DatabaseRole { get; set; }
        public string? DataGuardBroker { get; set; }
        /// <summary>
        /// May come from osstat, from the license section, or from the logical CPU count, in that
        /// order of preference.
        /// </summary>
        public int PhysicalCores { get; set; }
        /// <summary>
        /// When no source provides it, it is derived from the core count at 8 cores per socket,
        /// with a minimum of 1.
        /// </summary>
        public int Sockets { get; set; }
        public int LogicalProcessors { get; set; }
        public long PhysicalMemoryBytes { get; set; }
        public int SessionsCurrent { get; set; }
        public int SessionsHighwater { get; set; }
        public bool IsRac { get; set; }
        public int RacInstanceCount { get; set; }
        public string? ManagementPackAccess { get; set; }
        public string? LatestPatchId { get; set; }
        public string? LatestPatchDesc { get; set; }
        public string? LatestPatchDate { get; set; }
        /// <summary>
        /// Both lists start empty, so a scan without these sections saves no features or options.
        /// </summary>
        public List<ParsedFeature> Features { get; set; } = [];
        public List<ParsedOption> Options { get; set; } = [];
    }

    private sealed class ParsedFeature
    {
        /// <summary>
        /// Never empty once ParseRawData has filtered the rows.
        /// </summary>
        public string Name { get; set; } = "";
        public int DetectedUsages { get; set; }
        public bool CurrentlyUsed { get; set; }
        /// <summary>
        /// Kept as raw text; SaveFeaturesAsync turns it into a nullable DateTime.
        /// </summary>
        public string? FirstUsageDate { get; set; }
        public string? LastUsageDate { get; set; }
        public string? Description { get; set; }
    }

    private sealed class ParsedOption
    {
        public string Name { get; set; } = "";
        /// <summary>
        /// Matches the "FALSE" fallback used in ParseRawData, so an option with no value is
        /// disabled.
        /// </summary>
        public string Value { get; set; } = "FALSE";
    }
}
