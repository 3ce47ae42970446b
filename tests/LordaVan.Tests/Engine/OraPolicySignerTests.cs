/*
 * Checks that VerifySignature refuses a policy with no signature, and also one signed with a newly
 * generated private key.
 */
using LordaVan.Core.Policy;
using LordaVan.Engine.Policy;

namespace LordaVan.Tests.Engine;

public class OraPolicySignerTests
{
    [Fact]
    public void VerifySignature_RefusesUnsignedAndForeignSignedPolicies()
    {
        var policy = new OraPolicyFile { Version = "2026.12", Description = "test" };
        Assert.False(OraPolicySigner.VerifySignature(policy));

        var (_, foreignPrivateKey) = OraPolicySigner.GenerateKeyPair();
        policy.Signature = OraPolicySigner.SignPolicy(policy, foreignPrivateKey);
        Assert.False(OraPolicySigner.VerifySignature(policy));
    }
}
