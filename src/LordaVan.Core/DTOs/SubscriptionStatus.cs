/*
 * Immutable record of a subscription's plan, status and optional renewal time.
 */
namespace LordaVan.Core.DTOs;

public sealed record SubscriptionStatus(string Plan, string Status, DateTime? RenewsAt);
