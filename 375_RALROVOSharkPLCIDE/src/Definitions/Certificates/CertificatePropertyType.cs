/*
 * Enumerates the certificate properties that can be named: name, version, serial, signature
 * algorithm, issuer, validity, subject, public key, extensions and SHA-256 fingerprints.
 */
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.Certificates
{
    public enum CertificatePropertyType
    {
        Name,
        
        Version,

        SerialNumber,

        SignatureAlgorithm,

        Issuer,

        Validity,

        Validity_NotBefore,

        Validity_NotAfter,

        Subject,
        
        PublicKeyInfo,

        PublicKeyInfo_Algorithm,

        PublicKeyInfo_Key,
        
        Extensions,

        Extensions_Item,

        Sha256Fingerprints,

        Sha256_Certificate,

        Sha256_PublicKey,
    }
}
