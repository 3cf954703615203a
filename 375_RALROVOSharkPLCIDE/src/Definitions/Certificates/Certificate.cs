/*
 * Turns an X509Certificate2 into a fixed, ordered tree of display fields, which is built once in
 * the constructor and never changes. Groups have a null value and hold their items as children.
 * Child links certificates into a chain, and LeafDepth counts that chain by recursion. The indexer
 * looks up a field by type, and Encode passes the raw certificate bytes to whatever encoding
 * strategy it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using RALROVO.SharkPLC.IDE.Definitions.X509;

namespace RALROVO.SharkPLC.IDE.Definitions.Certificates
{
    /// <summary>
    /// (written from its callers, the certificate dialog's views): one shown field of a certificate;
    /// a group (Validity, PublicKeyInfo, Extensions, Sha256Fingerprints) holds its items as children.
    /// </summary>
    public sealed class CertificateProperty
    {
        public CertificatePropertyType Type { get; }
        public string Value { get; }
        public IReadOnlyList<CertificateProperty> Children { get; }

        public CertificateProperty(CertificatePropertyType type, string value, params CertificateProperty[] children)
        {
            Type = type;
            Value = value;
            // With no children passed, the params array is empty rather than null, so leaf fields
            // can be walked without a null check.
            Children = children;
        }
    }

    /// <summary>
    /// (written from its callers): a certificate as the certificate dialog shows it: its fields by
    /// CertificatePropertyType, and the certificate it issued in the same chain (Child).
    /// </summary>
    public sealed class Certificate : IX509Asset
    {
        public X509Certificate2 X509 { get; }
        public ReadOnlyMemory<byte> RawData { get; }
        public X509AssetOrigin Origin { get; }
        public X509AssetType Type => X509AssetType.Certificate;
        public Certificate Child { get; set; }
        internal bool IsChild { get; set; }
        public IReadOnlyList<CertificateProperty> Properties { get; }
        /// <summary>The certificates from this one down to the chain's leaf (the tree orders the roots by it).</summary>
        public int LeafDepth => 1 + (Child?.LeafDepth ?? 0);

        public Certificate(X509Certificate2 certificate, X509AssetOrigin origin)
        {
            X509 = certificate;
            RawData = new ReadOnlyMemory<byte>(certificate.RawData);
            Origin = origin;
            // The array order is the display order. The two Validity dates use the "u" sortable
            // pattern, for example 2024-01-31 12:00:00Z. Wherever an OID has no friendly name, its
            // dotted value is shown instead.
            Properties = new[]
            {
                new CertificateProperty(CertificatePropertyType.Name, certificate.GetNameInfo(X509NameType.SimpleName, false)),
                new CertificateProperty(CertificatePropertyType.Version, certificate.Version.ToString()),
                new CertificateProperty(CertificatePropertyType.SerialNumber, certificate.SerialNumber),
                new CertificateProperty(CertificatePropertyType.SignatureAlgorithm, certificate.SignatureAlgorithm.FriendlyName ?? certificate.SignatureAlgorithm.Value),
                new CertificateProperty(CertificatePropertyType.Issuer, certificate.Issuer),
                new CertificateProperty(CertificatePropertyType.Validity, null,
                    new CertificateProperty(CertificatePropertyType.Validity_NotBefore, certificate.NotBefore.ToString("u")),
                    new CertificateProperty(CertificatePropertyType.Validity_NotAfter, certificate.NotAfter.ToString("u"))),
                new CertificateProperty(CertificatePropertyType.Subject, certificate.Subject),
                new CertificateProperty(CertificatePropertyType.PublicKeyInfo, null,
                    new CertificateProperty(CertificatePropertyType.PublicKeyInfo_Algorithm, certificate.PublicKey.Oid.FriendlyName ?? certificate.PublicKey.Oid.Value),
                    new CertificateProperty(CertificatePropertyType.PublicKeyInfo_Key, Hex(certificate.GetPublicKey()))),
                new CertificateProperty(CertificatePropertyType.Extensions, null,
                    certificate.Extensions.Cast<X509Extension>()
                        .Select(e => new CertificateProperty(CertificatePropertyType.Extensions_Item, (e.Oid.FriendlyName ?? e.Oid.Value) + ": " + e.Format(false)))
                        .ToArray()),
                new CertificateProperty(CertificatePropertyType.Sha256Fingerprints, null,
                    new CertificateProperty(CertificatePropertyType.Sha256_Certificate, Sha256(certificate.RawData)),
                    new CertificateProperty(CertificatePropertyType.Sha256_PublicKey, Sha256(certificate.GetPublicKey()))),
            };
        }

        /// <summary>The first field of that type, the groups' items included.</summary>
        public CertificateProperty this[CertificatePropertyType type]
            => Properties.SelectMany(p => new[] { p }.Concat(p.Children)).First(p => p.Type == type);

        /// <summary>
        /// The strategy receives the raw encoded certificate and decides the text form.
        /// </summary>
        public string Encode(IEncodingStrategy strategy) => strategy.Encode(RawData);

        static string Sha256(byte[] data)
        {
            // The hash is 32 bytes, so the fingerprint comes out as 32 uppercase hex pairs.
            using (var sha = SHA256.Create())
                return Hex(sha.ComputeHash(data));
        }

        /// <summary>
        /// BitConverter writes "AB-CD-EF"; replacing the dashes gives "AB:CD:EF".
        /// </summary>
        static string Hex(byte[] data) => BitConverter.ToString(data).Replace('-', ':');
    }
}
