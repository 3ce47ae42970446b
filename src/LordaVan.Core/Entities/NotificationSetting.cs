using LordaVan.Core.Enums;

namespace LordaVan.Core.Entities;

/// <summary>
/// Notification channel settings and thresholds.
/// </summary>
public class NotificationSetting : BaseEntity
{
    /// <summary>Organization this setting belongs to</summary>
    public Guid OrganizationId { get; set; }

    /// <summary>Notification channel type</summary>
    public NotificationChannel Channel { get; set; }

    /// <summary>Whether this notification channel is enabled</summary>
    public bool Enabled { get; set; } = true;

    /// <summary>Email recipients (comma-separated)</summary>
    public string? EmailRecipients { get; set; }

    /// <summary>Slack webhook URL</summary>
    public string? SlackWebhookUrl { get; set; }

    /// <summary>Generic webhook URL</summary>
    public string? WebhookUrl { get; set; }

    /// <summary>Webhook signing secret (for HMAC verification)</summary>
    public string? WebhookSecret { get; set; }

    /// <summary>Minimum exposure amount in USD to trigger an alert</summary>
    public decimal ExposureThresholdUSD { get; set; } = 100000;

    /// <summary>Days before license expiry to warn</summary>
    public int LicenseExpiryDaysWarning { get; set; } = 90;

    /// <summary>Notify on risk level changes</summary>
    public bool NotifyOnRiskChange { get; set; } = true;

    /// <summary>Notify on new features detected</summary>
    public bool NotifyOnNewFeature { get; set; } = true;

    /// <summary>Notify on scan failures</summary>
    public bool NotifyOnScanFailure { get; set; } = true;

    /// <summary>Notify when new databases are discovered</summary>
    public bool NotifyOnNewDatabase { get; set; } = true;

    // Navigation properties
    public Organization? Organization { get; set; }
}
