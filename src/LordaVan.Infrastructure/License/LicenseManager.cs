/*
 * Decides whether the program may run. Check verifies the key stored in license.key and, when that
 * key is missing or fails, falls back to the trial whose start is stored in trial.dat. Activate
 * verifies a typed key and saves it only if it passes. Both go through Verify, so PublicKeyXml and
 * DataDir must be set before either is called.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace LordaVan.License;

/// <summary>
/// Result of a licence check or activation, as the Activate page reads it.
/// </summary>
public sealed class LicenseStatus
{
    public bool IsValid { get; init; }
    public bool IsTrial { get; init; }
    public bool IsExpired { get; init; }
    /// <summary>
    /// Only Verify sets this, and Check replaces a failed stored key with the trial status, so
    /// callers see it only from Activate.
    /// </summary>
    public bool IsMachineMismatch { get; init; }
    public int DaysRemaining { get; init; }
    public string? LicensedTo { get; init; }
    public string ErrorMessage { get; init; } = string.Empty;
}

/// <summary>
/// Trial and licence-key checks. A trial of <see cref="TrialDays"/> starts at the first check that allows it
/// and is recorded in <see cref="DataDir"/>. A key is "payload.signature" (Base64): the payload is JSON
/// (licensedTo, machineId, expires), signed by the vendor (RSA, SHA-256) and verified against <see cref="PublicKeyXml"/>.
/// </summary>
public sealed class LicenseManager
{
    /// <summary>
    /// This is part of the hashed machine text, so changing it changes the machine id and every
    /// existing key then fails the machine check.
    /// </summary>
    public string ProductId { get; set; } = "LordaVan";
    public int TrialDays { get; set; } = 14;
    public string DataDir { get; set; } = string.Empty;
    public string PublicKeyXml { get; set; } = string.Empty;

    private string TrialPath => Path.Combine(DataDir, "trial.dat");
    private string LicensePath => Path.Combine(DataDir, "license.key");

    private sealed record KeyPayload(string LicensedTo, string MachineId, DateTime? Expires);

    /// <summary>
    /// Takes the SHA-256 of product, machine name, user name and processor count, keeps the first
    /// 16 hex characters and groups them as four hyphen-joined blocks of four, so another user
    /// account on the same machine gets another id.
    /// </summary>
    public string GetMachineId()
    {
        var raw = $"{ProductId}|{System.Environment.MachineName}|{System.Environment.UserName}|{System.Environment.ProcessorCount}";
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(raw)))[..16];
        return string.Join("-", Enumerable.Range(0, 4).Select(i => hash.Substring(i * 4, 4)));
    }

    public LicenseStatus Check(bool allowBuiltInTrial)
    {
        if (File.Exists(LicensePath))
        {
            var licensed = Verify(File.ReadAllText(LicensePath).Trim());
            if (licensed.IsValid) return licensed;
        }

        if (!File.Exists(TrialPath))
        {
            if (!allowBuiltInTrial)
                return new LicenseStatus { ErrorMessage = "No valid license" };
            Directory.CreateDirectory(DataDir);
            // Written once as UTC in round-trip "O" format; RoundtripKind below keeps it UTC, so
            // the subtraction from UtcNow is not shifted by the local offset.
            File.WriteAllText(TrialPath, DateTime.UtcNow.ToString("O"));
        }

        var started = DateTime.Parse(File.ReadAllText(TrialPath).Trim(), null, System.Globalization.DateTimeStyles.RoundtripKind);
        // Elapsed days are truncated: with 14 trial days, 3.7 days in gives 14 − 3 = 11 left; from
        // 14.0 days on the result is 0 or less and the trial is expired.
        var daysLeft = TrialDays - (int)(DateTime.UtcNow - started).TotalDays;
        return daysLeft > 0
            ? new LicenseStatus { IsValid = true, IsTrial = true, DaysRemaining = daysLeft }
            : new LicenseStatus { IsTrial = true, IsExpired = true, ErrorMessage = "Trial expired" };
    }

    public LicenseStatus Activate(string key)
    {
        var status = Verify(key);
        if (status.IsValid)
        {
            Directory.CreateDirectory(DataDir);
            File.WriteAllText(LicensePath, key);
        }
        return status;
    }

    private LicenseStatus Verify(string key)
    {
        if (string.IsNullOrWhiteSpace(PublicKeyXml))
            return new LicenseStatus { ErrorMessage = "License verification is unavailable: no public key is installed." };

        KeyPayload? payload;
        try
        {
            var parts = key.Split('.');
            if (parts.Length != 2) return new LicenseStatus { ErrorMessage = "Invalid license key format." };
            var data = Convert.FromBase64String(parts[0]);
            using var rsa = RSA.Create();
            rsa.FromXmlString(PublicKeyXml);
            // The PKCS#1 v1.5 SHA-256 signature is checked on the raw payload bytes before any
            // JSON parsing.
            if (!rsa.VerifyData(data, Convert.FromBase64String(parts[1]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                return new LicenseStatus { ErrorMessage = "Invalid license key signature." };
            payload = JsonSerializer.Deserialize<KeyPayload>(data, LordaVan.Core.JsonDefaults.CaseInsensitive);
        }
        catch (Exception ex) when (ex is FormatException or JsonException or CryptographicException)
        {
            // Bad Base64, an unreadable public key XML, a failed signature operation and bad JSON
            // all end with this one message.
            return new LicenseStatus { ErrorMessage = "Invalid license key format." };
        }

        if (payload is null) return new LicenseStatus { ErrorMessage = "Invalid license key format." };
        if (!string.Equals(payload.MachineId, GetMachineId(), StringComparison.OrdinalIgnoreCase))
            return new LicenseStatus { IsMachineMismatch = true, ErrorMessage = "This license key was issued for another machine." };
        if (payload.Expires is { } expires && expires < DateTime.UtcNow)
            return new LicenseStatus { IsExpired = true, ErrorMessage = $"This license expired on {expires:yyyy-MM-dd}." };

        // Truncated like the trial: 2.9 days left reports 2, and a key without Expires reports
        // int.MaxValue.
        return new LicenseStatus
        {
            IsValid = true, LicensedTo = payload.LicensedTo,
            DaysRemaining = payload.Expires is { } e ? (int)(e - DateTime.UtcNow).TotalDays : int.MaxValue
        };
    }
}
