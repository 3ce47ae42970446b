/*
 * Contract that maps a feature name to its option requirement, or null when none applies.
 */
using LordaVan.Core.ValueObjects;

namespace LordaVan.Core.Interfaces;

public interface IFeatureLicenseMapper
{
    OptionRequirement? MapFeature(string featureName);
}
