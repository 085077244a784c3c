/*
 * Exposes a certificate's host together with its hash and public key, each both as raw bytes and
 * as text, for trust checks.
 */
namespace TelsaVia
{
    /// <summary>
    /// See: https://developer.xamarin.com/api/type/System.Security.Cryptography.X509Certificates.X509Certificate2/
    /// </summary>
    public interface ICustomCertificate
    {
        string Host { get; }

        byte[] Hash { get; }

        string HashString { get; }

        byte[] PublicKey { get; }

        string PublicKeyString { get; }
    }
}
