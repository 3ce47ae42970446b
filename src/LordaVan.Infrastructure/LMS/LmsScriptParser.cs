/*
 * Turns the text outputs of a set of collection scripts, keyed by script name, into one
 * LmsParseResult and estimates a licence cost from it. Parse looks up each known key and hands its
 * text to a matching parser. Missing keys are skipped, so any subset of outputs works. The parsers
 * only fill fields on the shared result. CalculateExposure must run last because it reads the
 * cores, platform and edition, and the options that the feature parser collected. The remaining
 * classes are the data carriers that the parser fills.
 */
using Microsoft.Extensions.Logging;
using LordaVan.Core.Enums;
using System.Text;
using System.Text.RegularExpressions;
namespace LordaVan.Infrastructure.Services;
/// <summary>Parses LMS script outputs into structured LMS data.</summary>
public sealed class LmsScriptParser
{
private readonly ILogger<LmsScriptParser> _logger;
public LmsScriptParser(ILogger<LmsScriptParser> logger) => _logger = logger;
/// <summary>
/// Each parser writes its own fields, so their order matters little, but CalculateExposure must
/// follow them all. If no output gave a positive core count, every exposure field stays zero.
/// </summary>
public LmsParseResult Parse(Dictionary<string, string> scriptOutputs)
{
var result = new LmsParseResult();
if (scriptOutputs.TryGetValue("version", out var vd)) ParseVersion(vd, result);
if (scriptOutputs.TryGetValue("host_info", out var hi)) ParseHostInfo(hi, result);
if (scriptOutputs.TryGetValue("cpu_count", out var cc)) ParseCpuCount(cc, result);
if (scriptOutputs.TryGetValue("dba_feature_usage", out var fu)) ParseFeatureUsage(fu, result);
if (scriptOutputs.TryGetValue("v_option", out var vo)) ParseVOption(vo, result);
if (scriptOutputs.TryGetValue("registry", out var reg)) ParseRegistry(reg, result);
if (scriptOutputs.TryGetValue("middleware", out var mw)) ParseMiddleware(mw, result);
if (scriptOutputs.TryGetValue("java", out var jv)) ParseJava(jv, result);
CalculateExposure(result);
_logger.LogInformation("LMS Parse: {Version} on {Hostname} — {Cores} cores, {Features} features, {Options} options detected, ${Exposure:N0} exposure",
result.OracleVersion, result.Hostname, result.PhysicalCores, result.DetectedFeatures.Count, result.RequiredOptions.Count, result.EstimatedExposureUSD);
return result;
}
/// <summary>
/// KeyFor tries its arms in order, so a name matching several takes the first: 'host_cpu.csv'
/// becomes host_info, not cpu_count. An unmatched name falls back to itself with .csv, .txt and
/// .sql removed, and Parse only reads it if that equals a known key. Otherwise the result holds
/// only defaults.
/// </summary>
public LmsParseResult ParseSingleFile(string filename, string content) => Parse(new Dictionary<string, string> { [KeyFor(filename)] = content });
/// <summary>The key Parse looks a script output up under, detected from its file name.</summary>
public static string KeyFor(string filename) => filename.ToLower() switch
{
var f when f.Contains("version") => "version",
var f when f.Contains("host") => "host_info",
var f when f.Contains("cpu") => "cpu_count",
var f when f.Contains("feature") || f.Contains("dba_feature") => "dba_feature_usage",
var f when f.Contains("option") || f.Contains("v$option") || f.Contains("v_option") => "v_option",
var f when f.Contains("registry") || f.Contains("component") => "registry",
var f when f.Contains("middleware") || f.Contains("weblogic") || f.Contains("fusion") => "middleware",
var f when f.Contains("java") || f.Contains("jdk") || f.Contains("jre") => "java",
_ => filename.Replace(".csv","").Replace(".txt","").Replace(".sql","")
};
private void ParseVersion(string data, LmsParseResult result)
{
var m = Regex.Match(data, @"Oracle Database (\d+[c]?)\s+(Enterprise|Standard)\s+Edition(?<se2> 2| Two)?.*?(\d+\.\d+\.\d+\.\d+)", RegexOptions.IgnoreCase);
if (m.Success) { result.OracleVersion = m.Groups[3].Value; result.Edition = m.Groups[2].Value.Contains("Enterprise", StringComparison.OrdinalIgnoreCase) ? OracleEdition.EnterpriseEdition : m.Groups["se2"].Success ? OracleEdition.StandardEdition2 : OracleEdition.StandardEdition; }
// This fallback only applies when the banner set no version. It takes the first five-part dotted
// number, and Edition keeps the result's default.
var loose = Regex.Match(data, @"(\d{1,2}\.\d+\.\d+\.\d+\.\d+)");
if (loose.Success && string.IsNullOrEmpty(result.OracleVersion)) result.OracleVersion = loose.Groups[1].Value;
}
private void ParseHostInfo(string data, LmsParseResult result)
{
// Accepts forms such as 'HOST_NAME=x', 'hostname: x' or 'host_name,x'. The value runs to the next
// whitespace, and surrounding quotes are trimmed afterwards.
var h = Regex.Match(data, @"(?:HOST_NAME|HOSTNAME|host_name)\s*[,=:]\s*[""']?(\S+)", RegexOptions.IgnoreCase);
if (h.Success) result.Hostname = h.Groups[1].Value.Trim('"', '\'');
// The platform value may contain spaces and stops at a quote, comma or newline. CalculateExposure
// later checks it for SPARC.
var p = Regex.Match(data, @"(?:PLATFORM|platform)\s*[,=:]\s*[""']?([^""'\n,]+)", RegexOptions.IgnoreCase);
if (p.Success) result.Platform = p.Groups[1].Value.Trim();
}
private void ParseCpuCount(string data, LmsParseResult result)
{
// Format 1: Key=value (EXPORT format)
// CPU_CORE_COUNT=8
// CPU_SOCKET_COUNT=2
// CPU_COUNT=16
// Format 2: CSV matrix (row1=headers, row2=values)
var lines = data.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
.Where(l => !l.StartsWith('#') && !l.StartsWith("--")).ToArray();
// Try CSV matrix format first (header row + value row)
if (lines.Length >= 2)
{
// The first two non-comment lines are read as a header row and a value row.
var headers = lines[0].Split(',', StringSplitOptions.TrimEntries);
var values = lines[1].Split(',', StringSplitOptions.TrimEntries);
// This is treated as a matrix only when both rows have the same field count of at least two.
// Key=value lines have one field each and fall through.
if (headers.Length >= 2 && headers.Length == values.Length)
{
// Lookup is case-insensitive, and a repeated header keeps its last value.
var kv = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
for (int i = 0; i < headers.Length; i++) kv[headers[i]] = values[i];
// Try all common field name variations
foreach (var key in new[] { "CPU_CORE_COUNT", "PHYSICAL_CORES", "cpu_count_current" })
if (kv.TryGetValue(key, out var v) && int.TryParse(v, out var n) && n > 0) { result.PhysicalCores = n; break; }
// For each quantity, the first listed name with a positive integer wins.
foreach (var key in new[] { "CPU_SOCKET_COUNT", "PHYSICAL_SOCKETS", "socket_count" })
if (kv.TryGetValue(key, out var v) && int.TryParse(v, out var n) && n > 0) { result.PhysicalSockets = n; break; }
foreach (var key in new[] { "CPU_COUNT", "LOGICAL_CPU", "NUM_CPUS" })
if (kv.TryGetValue(key, out var v) && int.TryParse(v, out var n) && n > 0) { result.LogicalCpus = n; break; }
// Only a positive core count counts as success. Otherwise the regex pass runs over the whole text
// and may overwrite the sockets and logical CPUs found above.
if (result.PhysicalCores > 0) return; // CSV matrix success
}
}
// Fallback: key=value format (from EXPORT)
var cores = Regex.Match(data, @"(?:CPU_CORE_COUNT|PHYSICAL_CORES?|cpu_count_current)\s*[=:]\s*(\d+)", RegexOptions.IgnoreCase);
if (cores.Success) result.PhysicalCores = int.Parse(cores.Groups[1].Value);
var sockets = Regex.Match(data, @"(?:CPU_SOCKET_COUNT|PHYSICAL_SOCKETS?|socket_count)\s*[=:]\s*(\d+)", RegexOptions.IgnoreCase);
if (sockets.Success) result.PhysicalSockets = int.Parse(sockets.Groups[1].Value);
// Example: 'CPU_CORE_COUNT=8' then 'CPU_COUNT=16' gives 8 cores and 16 logical CPUs, since
// CPU_CORE_COUNT does not contain CPU_COUNT.
var logical = Regex.Match(data, @"(?:LOGICAL_CPU|CPU_COUNT|NUM_CPUS|cpu_count)\s*[=:]\s*(\d+)", RegexOptions.IgnoreCase);
if (logical.Success) result.LogicalCpus = int.Parse(logical.Groups[1].Value);
}
private void ParseFeatureUsage(string data, LmsParseResult result)
{
foreach (var line in data.Split('\n', StringSplitOptions.RemoveEmptyEntries))
{
// Columns are read as 0 for the name, 2 for the usage count and 4 for the detected flag. This
// split ignores quoting.
var parts = line.Split(',');
if (parts.Length < 3) continue;
var name = parts[0].Trim().Trim('"');
var usageCount = parts.Length > 2 ? parts[2].Trim().Trim('"') : "0";
var detected = parts.Length > 4 ? parts[4].Trim().Trim('"') : "";
// Drops the header row and dashed separator lines.
if (name.Equals("NAME", StringComparison.OrdinalIgnoreCase) || name.StartsWith("---")) continue;
// A row counts as used if column 4 is TRUE or column 2 parses to a positive integer. For example,
// 'ADDM,x,3' counts as used through its count alone.
bool isUsed = detected.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || (int.TryParse(usageCount, out var u) && u > 0);
if (isUsed)
{
// Only used features are stored, so IsUsed is always true here. The raw count string is kept as
// text.
result.DetectedFeatures.Add(new LmsDetectedFeature(name, isUsed, usageCount));
if (FeatureToOptionMap.TryGetValue(name, out var optionName))
{
// The first feature mapping to an option creates its entry, at price 0 if the option is unpriced.
// Later features only add triggers, so each option is charged once however many features hit it.
if (!result.RequiredOptions.ContainsKey(optionName))
result.RequiredOptions[optionName] = new OptionDetail(optionName, OptionPrices.GetValueOrDefault(optionName, 0), new List<string>());
result.RequiredOptions[optionName].TriggerFeatures.Add(name);
}
}
}
}
private void ParseVOption(string data, LmsParseResult result)
{
foreach (var line in data.Split('\n', StringSplitOptions.RemoveEmptyEntries))
{
var parts = line.Split(',');
if (parts.Length < 2) continue;
var param = parts[0].Trim().Trim('"');
var value = parts[1].Trim().Trim('"');
// Rows are parameter,value. Only TRUE values are recorded, and exposure ignores this list.
if (param.Equals("PARAMETER", StringComparison.OrdinalIgnoreCase)) continue;
if (value.Equals("TRUE", StringComparison.OrdinalIgnoreCase)) result.InstalledOptions.Add(param);
}
}
private void ParseRegistry(string data, LmsParseResult result)
{
foreach (var line in data.Split('\n', StringSplitOptions.RemoveEmptyEntries))
{
var parts = line.Split(',');
if (parts.Length < 4) continue;
// Column 1 is the component id and column 3 the status. A header row drops out because its status
// is neither VALID nor LOADED.
var compId = parts[1].Trim().Trim('"'); var status = parts[3].Trim().Trim('"');
if (status.Equals("VALID", StringComparison.OrdinalIgnoreCase) || status.Equals("LOADED", StringComparison.OrdinalIgnoreCase))
result.InstalledComponents.Add(compId);
}
}
private void ParseMiddleware(string data, LmsParseResult result)
{
var lines = data.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
// Skip header
foreach (var line in lines.Skip(1))
{
// The first line is always skipped as a header. SplitCsvLine keeps quoted commas, so a quoted
// install path stays one column.
var cols = SplitCsvLine(line);
if (cols.Length < 3) continue;
// Missing trailing columns take defaults: port 0, status Running, edition empty and price 0. An
// unparsable port or price also gives 0.
var entry = new LmsMiddlewareEntry
{
ProductName = Clean(cols[0]),
Version = cols.Length > 1 ? Clean(cols[1]) : "",
InstallPath = cols.Length > 2 ? Clean(cols[2]) : "",
Port = cols.Length > 3 && int.TryParse(Clean(cols[3]), out var p) ? p : 0,
Status = cols.Length > 4 ? Clean(cols[4]) : "Running",
Edition = cols.Length > 5 ? Clean(cols[5]) : "",
PricePerProcessor = cols.Length > 6 && decimal.TryParse(Clean(cols[6]), out var pr) ? pr : 0,
};
// Rows with an empty product name are dropped.
if (!string.IsNullOrEmpty(entry.ProductName))
result.MiddlewareEntries.Add(entry);
}
_logger.LogInformation("Parsed {Count} middleware instances", result.MiddlewareEntries.Count);
}
private void ParseJava(string data, LmsParseResult result)
{
var lines = data.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
foreach (var line in lines.Skip(1))
{
var cols = SplitCsvLine(line);
if (cols.Length < 3) continue;
var vendor = cols.Length > 1 ? Clean(cols[1]) : "";
// When columns 4 and 5 are absent, a vendor containing 'Oracle' sets both IsOracleJava and
// RequiresLicense. When those columns are present, only a literal TRUE sets them.
var isOracle = vendor.Contains("Oracle", StringComparison.OrdinalIgnoreCase);
var entry = new LmsJavaEntry
{
JavaVersion = Clean(cols[0]),
Vendor = vendor,
JavaHome = cols.Length > 2 ? Clean(cols[2]) : "",
MajorVersion = cols.Length > 3 && int.TryParse(Clean(cols[3]), out var m) ? m : 0,
IsOracleJava = cols.Length > 4 ? Clean(cols[4]).Equals("TRUE", StringComparison.OrdinalIgnoreCase) : isOracle,
RequiresLicense = cols.Length > 5 ? Clean(cols[5]).Equals("TRUE", StringComparison.OrdinalIgnoreCase) : isOracle,
Status = cols.Length > 6 ? Clean(cols[6]) : "Active",
};
// Rows with an empty version are dropped.
if (!string.IsNullOrEmpty(entry.JavaVersion))
result.JavaEntries.Add(entry);
}
_logger.LogInformation("Parsed {Count} Java installations", result.JavaEntries.Count);
}
/// <summary>Splits CSV handling quoted fields with commas inside.</summary>
private static string[] SplitCsvLine(string line)
{
var cols = new List<string>();
bool inQuote = false;
var current = new StringBuilder();
foreach (var ch in line)
{
// Each quote toggles quoting and is dropped, so 'a,"b,c",d' gives a, then b,c, then d. A doubled
// quote toggles twice and vanishes.
if (ch == '"') { inQuote = !inQuote; continue; }
if (ch == ',' && !inQuote) { cols.Add(current.ToString()); current.Clear(); continue; }
current.Append(ch);
}
// The last field is added after the loop. An empty line therefore yields one empty field, and a
// trailing comma yields a final empty field.
cols.Add(current.ToString());
return cols.ToArray();
}
/// <summary>
/// Whitespace is trimmed before quotes, so ' "x" ' becomes x but '" x "' keeps its inner spaces.
/// </summary>
private static string Clean(string s) => s.Trim().Trim('"');
private void CalculateExposure(LmsParseResult result)
{
// Without a positive core count nothing is priced, and ProcessorsRequired stays 0.
if (result.PhysicalCores <= 0) return;
// A platform containing SPARC counts one processor per core; any other platform, or a null one,
// counts half.
decimal coreFactor = result.Platform?.Contains("SPARC", StringComparison.OrdinalIgnoreCase) == true ? 1.0m : 0.5m;
// Ceiling rounds partial processors up: 5 cores × 0.5 gives 2.5, so 3.
result.ProcessorsRequired = (int)Math.Ceiling(result.PhysicalCores * coreFactor);
// Any non-Enterprise edition, Standard or Standard Edition 2, uses the lower price.
decimal dbPrice = result.Edition == OracleEdition.EnterpriseEdition ? 47500m : 17500m;
result.DatabaseExposureUSD = result.ProcessorsRequired * dbPrice;
// Example: 8 non-SPARC Enterprise cores give 4 processors. That is 4 × 47500 = 190000 for the
// database plus 4 × 7500 = 30000 for Diagnostics Pack, 220000 in all.
result.OptionExposureUSD = result.RequiredOptions.Values.Sum(o => o.PricePerProcessor * result.ProcessorsRequired);
result.EstimatedExposureUSD = result.DatabaseExposureUSD + result.OptionExposureUSD;
}
/// <summary>
/// Keys match the trimmed column-0 feature name case-insensitively. Each value needs an
/// OptionPrices entry to get a nonzero price.
/// </summary>
static readonly Dictionary<string, string> FeatureToOptionMap = new(StringComparer.OrdinalIgnoreCase)
{
["AWR Report"]="Diagnostics Pack",["AWR Baseline"]="Diagnostics Pack",["AWR Warehouse"]="Diagnostics Pack",
["Automatic Database Diagnostic Monitor"]="Diagnostics Pack",["ADDM"]="Diagnostics Pack",
["Active Session History"]="Diagnostics Pack",["ASH Report"]="Diagnostics Pack",
["Baseline Adaptive Thresholds"]="Diagnostics Pack",["Baseline Static Computations"]="Diagnostics Pack",
["SQL Monitoring and Tuning pages"]="Diagnostics Pack",
["SQL Tuning Advisor"]="Tuning Pack",["SQL Access Advisor"]="Tuning Pack",["SQL Profile"]="Tuning Pack",
["Automatic SQL Tuning Advisor"]="Tuning Pack",["Real-Time SQL Monitoring"]="Tuning Pack",["SQL Tuning Set"]="Tuning Pack",
["Transparent Data Encryption"]="Advanced Security",["TDE"]="Advanced Security",["Data Redaction"]="Advanced Security",
["Encrypted Tablespaces"]="Advanced Security",["Network Encryption"]="Advanced Security",
["HeapCompression"]="Advanced Compression",["Backup BZIP2 Compression"]="Advanced Compression",
["Backup LOW Compression"]="Advanced Compression",["Backup MEDIUM Compression"]="Advanced Compression",
["Backup HIGH Compression"]="Advanced Compression",["Data Guard"]="Advanced Compression",
["SecureFile Compression (user)"]="Advanced Compression",["SecureFile Deduplication (user)"]="Advanced Compression",
["Partitioning (user)"]="Partitioning",["Zone maps"]="Partitioning",
["OLAP - Analytic Workspaces"]="OLAP",["OLAP - Cubes"]="OLAP",
["Real Application Clusters (RAC)"]="Real Application Clusters",["RAC"]="Real Application Clusters",
["Spatial"]="Spatial and Graph",["Locator"]="Spatial and Graph",
["Label Security"]="Label Security",["Oracle Label Security"]="Label Security",
["Database Vault"]="Database Vault",["Oracle Database Vault"]="Database Vault",
["Active Data Guard"]="Active Data Guard",["Active Data Guard - Real-Time Query"]="Active Data Guard",
["In-Memory Column Store"]="In-Memory",["In-Memory Aggregation"]="In-Memory",
["Multitenant"]="Multitenant",["Oracle Pluggable Databases"]="Multitenant",
};
/// <summary>
/// Per-processor prices on the same scale as dbPrice in CalculateExposure.
/// </summary>
static readonly Dictionary<string, decimal> OptionPrices = new(StringComparer.OrdinalIgnoreCase)
{["Diagnostics Pack"]=7500m,["Tuning Pack"]=5000m,["Advanced Security"]=15000m,["Advanced Compression"]=11500m,
["Partitioning"]=11500m,["OLAP"]=23000m,["Real Application Clusters"]=23000m,["Spatial and Graph"]=17500m,
["Label Security"]=11500m,["Database Vault"]=11500m,["Active Data Guard"]=11500m,["In-Memory"]=23000m,["Multitenant"]=17500m};
}
/// <summary>
/// Edition defaults to EnterpriseEdition, so output without a recognised banner is priced at the
/// higher rate.
/// </summary>
public sealed class LmsParseResult
{
public string? Hostname { get; set; }
public string? Platform { get; set; }
public string? OracleVersion { get; set; }
public OracleEdition Edition { get; set; } = OracleEdition.EnterpriseEdition;
public int PhysicalCores { get; set; }
public int PhysicalSockets { get; set; }
public int LogicalCpus { get; set; }
/// <summary>
/// Set only by CalculateExposure.
/// </summary>
public int ProcessorsRequired { get; set; }
public List<LmsDetectedFeature> DetectedFeatures { get; set; } = new();
/// <summary>
/// Keyed by option name with the default case-sensitive comparer. CalculateExposure sums its
/// prices.
/// </summary>
public Dictionary<string, OptionDetail> RequiredOptions { get; set; } = new();
public List<string> InstalledOptions { get; set; } = new();
public List<string> InstalledComponents { get; set; } = new();
public List<LmsMiddlewareEntry> MiddlewareEntries { get; set; } = new();
public List<LmsJavaEntry> JavaEntries { get; set; } = new();
public decimal DatabaseExposureUSD { get; set; }
public decimal OptionExposureUSD { get; set; }
public decimal EstimatedExposureUSD { get; set; }
}
/// <summary>
/// One middleware row, with defaults matching ParseMiddleware's fallbacks.
/// </summary>
public sealed class LmsMiddlewareEntry
{
public string ProductName { get; set; } = "";
public string Version { get; set; } = "";
public string InstallPath { get; set; } = "";
public int Port { get; set; }
public string Status { get; set; } = "Running";
public string Edition { get; set; } = "";
public decimal PricePerProcessor { get; set; }
}
/// <summary>
/// One Java row, with defaults matching ParseJava's fallbacks.
/// </summary>
public sealed class LmsJavaEntry
{
public string JavaVersion { get; set; } = "";
public string Vendor { get; set; } = "";
public string JavaHome { get; set; } = "";
public int MajorVersion { get; set; }
public bool IsOracleJava { get; set; }
public bool RequiresLicense { get; set; }
public string Status { get; set; } = "Active";
}
public sealed class LmsDetectedFeature
{
public string Name { get; set; } = "";
public bool IsUsed { get; set; }
public string UsageCount { get; set; } = "";
public LmsDetectedFeature() { }
/// <summary>
/// Marks the three-argument constructor as the one System.Text.Json uses when deserializing.
/// </summary>
[System.Text.Json.Serialization.JsonConstructor]
public LmsDetectedFeature(string name, bool isUsed, string usageCount)
{ Name = name; IsUsed = isUsed; UsageCount = usageCount; }
}
public sealed class OptionDetail
{
public string OptionName { get; set; }
public decimal PricePerProcessor { get; set; }
public List<string> TriggerFeatures { get; set; }
/// <summary>
/// Stores the given list itself, and ParseFeatureUsage appends each trigger feature to it.
/// </summary>
public OptionDetail(string name, decimal price, List<string> triggers) { OptionName = name; PricePerProcessor = price; TriggerFeatures = triggers; }
}
