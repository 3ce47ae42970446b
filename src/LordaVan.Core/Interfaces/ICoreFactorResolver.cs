/*
 * Contract that turns a processor model and scan date into a core factor, using a given table.
 */
using LordaVan.Core.Entities;

namespace LordaVan.Core.Interfaces;

public interface ICoreFactorResolver
{
    decimal Resolve(string? processorModel, DateTime scanDate, IReadOnlyList<CoreFactorEntry> coreFactorTable);
}
