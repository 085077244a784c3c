/*
 * Defines a callback that takes an ICustomCertificate and returns a bool trust decision.
 */
namespace TelsaVia
{
    public delegate bool ShouldTrustCertificate(ICustomCertificate certificate);
}
