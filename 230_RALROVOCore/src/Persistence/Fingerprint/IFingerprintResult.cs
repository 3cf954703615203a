/*
 * Exposes one fingerprint result in three forms: raw hash bytes, a Base64 string and an int hash
 * code.
 */
using System.Security.Cryptography;
using RALROVO.Core.Persistence.Remote.Server;

namespace RALROVO.Core.Persistence.Fingerprint
{
    public interface IFingerprintResult
    {
        byte[] ResultAsBinaryHash { get; }
        string ResultAsBase64Hash { get; }
        int ResultAsHashCode { get; }
    }
}
