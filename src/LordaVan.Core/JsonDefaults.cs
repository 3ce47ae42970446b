using System.Text.Json;

namespace LordaVan.Core;

/// <summary>
/// Centralized JSON serialization options. Use these instead of creating new instances.
/// </summary>
public static class JsonDefaults
{
    /// <summary>
    /// Shared instances keep their metadata cache. System.Text.Json locks options after first use,
    /// so never mutate these.
    /// </summary>
    public static readonly JsonSerializerOptions CaseInsensitive = new()
    {
        PropertyNameCaseInsensitive = true
    };

    public static readonly JsonSerializerOptions CamelCase = new()
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    public static readonly JsonSerializerOptions Indented = new()
    {
        PropertyNameCaseInsensitive = true,
        WriteIndented = true
    };
}
