/*
 * Holds a named connection string with an environment label; both constructors set the same three
 * strings, and System.Text.Json uses the marked one.
 */
using System.Text.Json.Serialization;

namespace LordaVan.Core.ValueObjects;

public sealed class DatabaseTarget
{
    public string Name { get; set; } = "";
    public string ConnectionString { get; set; } = "";
    public string Environment { get; set; } = "";

    public DatabaseTarget() { }

    [JsonConstructor]
    public DatabaseTarget(string name, string connectionString, string environment)
    {
        Name = name;
        ConnectionString = connectionString;
        Environment = environment;
    }
}
