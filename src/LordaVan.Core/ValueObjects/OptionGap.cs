/*
 * Carries one option's price per processor, processor count, exposure and triggering feature, set
 * through properties or through the JsonConstructor-marked constructor.
 */
using System.Text.Json.Serialization;

namespace LordaVan.Core.ValueObjects;

public sealed class OptionGap
{
    public string OptionName { get; set; } = "";
    public decimal PricePerProcessor { get; set; }
    public int ProcessorsAffected { get; set; }
    /// <summary>
    /// Stored as passed in; nothing here computes it from price and processor count.
    /// </summary>
    public decimal TotalExposure { get; set; }
    public string TriggerFeature { get; set; } = "";

    public OptionGap() { }

    [JsonConstructor]
    public OptionGap(string optionName, decimal pricePerProcessor, int processorsAffected, decimal totalExposure, string triggerFeature)
    {
        OptionName = optionName;
        PricePerProcessor = pricePerProcessor;
        ProcessorsAffected = processorsAffected;
        TotalExposure = totalExposure;
        TriggerFeature = triggerFeature;
    }
}
