/*
 * Finished fingerprint results as bytes, Base64 text and a 32-bit code; FingerprintGenerator
 * implements it.
 */
namespace RALROVO.Core.Persistence.Fingerprint {
    public interface IFingerprintResult {
        byte[] ResultAsBinaryHash {
            get;
        }

        string ResultAsBase64Hash {
            get;
        }

        int ResultAsHashCode {
            get;
        }
    }
}
