/*
 * Holds a named query's rows, each a column-to-value dictionary whose values may be null, plus a
 * row count and a duration in milliseconds.
 */
using System.Text.Json.Serialization;

namespace LordaVan.Core.ValueObjects;

public sealed class OracleQueryResult
{
    public string QueryName { get; set; } = "";
    public List<Dictionary<string, object?>> Rows { get; set; } = [];
    /// <summary>
    /// Set independently, so it is not kept in sync with Rows.Count here.
    /// </summary>
    public int RowCount { get; set; }
    public int DurationMs { get; set; }

    public OracleQueryResult() { }

    [JsonConstructor]
    public OracleQueryResult(string queryName, List<Dictionary<string, object?>> rows, int rowCount, int durationMs)
    {
        QueryName = queryName;
        Rows = rows;
        RowCount = rowCount;
        DurationMs = durationMs;
    }
}
