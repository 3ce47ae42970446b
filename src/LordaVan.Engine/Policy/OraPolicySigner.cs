using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using LordaVan.Core.Policy;

namespace LordaVan.Engine.Policy;

/// <summary>
/// Gatekeeper for OraPolicy library signing and verification.
/// 
/// Sign: Used at build time to sign the core factor library (CI/CD).
/// Verify: Ensures the factor library has not been tampered with
///         since it was signed.
/// </summary>
public static class OraPolicySigner
{
    // LordaVan library signing public key
    private const string PublicKeyXml = @"<RSAKeyValue><Modulus>vYksdogOSFJBjlcsxIFbTGjaT5I/uJ0lW/F44dpJYm9fRxN115oI3p0z2jleQcSmVNL5j05FUnVXVXuKp1j6TxQBlzQc//5QoMRlt1FgmcgqiA2mwj2IxJ3KRLkiZ8UPtqJqA6HQOubXHljyxdb8308dEN1AT4in/slWm/yxLjiX1KvNxrKTbI4H4P1cmOTzM33aZUB9hwXAPw4gA0g+JKharnXrFjy8TB6X+TZOgbnsXtzC2QVLhTzhBgsPSmq4gLz4PK087z1eWGoYxe8DTC654/xfxvljQreJM4UAEtWPruSe3HtxVQplUBEnvXANgjcB8ljAgEZmPldd6fen5Q==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

    public static bool VerifySignature(OraPolicyFile policy)
    {
        // A null, empty or blank signature counts as unsigned and is rejected without any crypto
        // work.
        if (string.IsNullOrWhiteSpace(policy.Signature)) return false;
        try
        {
            var payload = SerializeForSigning(policy);
            var data = Encoding.UTF8.GetBytes(payload);
            // Malformed Base64 throws FormatException, which the catch turns into false.
            var sigBytes = Convert.FromBase64String(policy.Signature);

            using var rsa = RSA.Create();
            rsa.FromXmlString(PublicKeyXml);
            return rsa.VerifyData(data, sigBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
        catch (Exception ex)
        {
            // Every failure, including a bad key or signature format, yields false instead of
            // throwing.
            Trace.WriteLine($"[LordaVan] Signature verification failed: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Signs a policy file. Used at build time (CI/CD environment).
    /// Requires the private key in XML format.
    /// </summary>
    public static string SignPolicy(OraPolicyFile policy, string privateKeyXml)
    {
        var payload = SerializeForSigning(policy);
        var data = Encoding.UTF8.GetBytes(payload);

        using var rsa = RSA.Create();
        rsa.FromXmlString(privateKeyXml);
        // Hash and padding must match VerifyData: SHA-256 with PKCS#1 v1.5.
        var sig = rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        return Convert.ToBase64String(sig);
    }

    /// <summary>
    /// Generates an RSA key pair (for CI/CD setup).
    /// Stores the public key in source and keeps the private key in a secure vault.
    /// </summary>
    public static (string PublicKeyXml, string PrivateKeyXml) GenerateKeyPair()
    {
        using var rsa = RSA.Create(2048);
        // false exports only modulus and exponent; true also exports the private parameters.
        return (rsa.ToXmlString(false), rsa.ToXmlString(true));
    }

    /// <summary>
    /// Serializes the policy file for signing/verification (signature field excluded)
    /// </summary>
    internal static string SerializeForSigning(OraPolicyFile policy)
    {
        // The signature field is blanked so it never signs itself. Any property added to
        // OraPolicyFile but not copied here goes out at its default value, so its contents stay
        // unsigned.
        var signingPolicy = new OraPolicyFile
        {
            Version = policy.Version,
            Released = policy.Released,
            MinAppVersion = policy.MinAppVersion,
            Description = policy.Description,
            ChangeLog = policy.ChangeLog,
            CoreFactors = policy.CoreFactors,
            FeatureMappings = policy.FeatureMappings,
            PolicyRules = policy.PolicyRules,
            Signature = ""
        };

        // Signer and verifier share these options. Changing naming, indentation or escaping
        // changes the payload bytes and invalidates every existing signature.
        var options = new JsonSerializerOptions
        {
            WriteIndented = false,
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.Never,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };
        return JsonSerializer.Serialize(signingPolicy, options);
    }
}
