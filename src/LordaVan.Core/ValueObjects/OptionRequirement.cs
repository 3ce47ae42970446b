/*
 * Pairs a feature pattern with the license name, per-processor price, category and description it
 * maps to, filled through properties or the JSON constructor.
 */
using System.Text.Json.Serialization;

namespace LordaVan.Core.ValueObjects;

public sealed class OptionRequirement
{
    /// <summary>
    /// This class only stores the pattern; nothing here matches it against feature names.
    /// </summary>
    public string FeaturePattern { get; set; } = "";
    public string RequiredLicenseName { get; set; } = "";
    public decimal PricePerProcessor { get; set; }
    public string Category { get; set; } = "";
    public string Description { get; set; } = "";

    public OptionRequirement() { }

    [JsonConstructor]
    public OptionRequirement(string featurePattern, string requiredLicenseName, decimal pricePerProcessor, string category, string description)
    {
        FeaturePattern = featurePattern;
        RequiredLicenseName = requiredLicenseName;
        PricePerProcessor = pricePerProcessor;
        Category = category;
        Description = description;
    }
}
