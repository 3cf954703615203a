using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using RALROVO.SharkPLC.IDE.Definitions.Certificates;

namespace RALROVO.SharkPLC.IDE.Definitions.X509
{
    /// <summary>
    /// (written from its callers, the certificate dialog's managers and download tab): PEM text of one
    /// asset type, base64 in lines of the given length between "-----BEGIN label-----" and "-----END label-----"
    /// (CERTIFICATE, PRIVATE KEY; any "... PRIVATE KEY" label decodes as a key).
    /// </summary>
    public class PemEncodingStrategy : IEncodingStrategy
    {
        const string Dashes = "-----";
        readonly int m_LineLength;

        public X509AssetType AssetType { get; }

        public PemEncodingStrategy(int lineLength, X509AssetType assetType)
        {
            m_LineLength = lineLength;
            AssetType = assetType;
        }

        string Label => AssetType == X509AssetType.Certificate ? "CERTIFICATE" : "PRIVATE KEY";

        bool Accepts(string label) => AssetType == X509AssetType.Certificate ? label == "CERTIFICATE" : label.EndsWith("PRIVATE KEY", StringComparison.Ordinal);

        public string Encode(ReadOnlyMemory<byte> data)
        {
            var base64 = Convert.ToBase64String(data.ToArray());
            var builder = new StringBuilder().Append(Dashes).Append("BEGIN ").Append(Label).Append(Dashes).Append('\n');
            for (int i = 0; i < base64.Length; i += m_LineLength)
                builder.Append(base64, i, Math.Min(m_LineLength, base64.Length - i)).Append('\n');
            return builder.Append(Dashes).Append("END ").Append(Label).Append(Dashes).Append('\n').ToString();
        }

        public bool TryDecode(string encoded, ref int offset, out byte[] decoded)
        {
            decoded = null;
            while (offset < encoded.Length)
            {
                int begin = encoded.IndexOf(Dashes + "BEGIN ", offset, StringComparison.Ordinal);
                if (begin < 0)
                    break;
                int labelStart = begin + Dashes.Length + 6;
                int labelEnd = encoded.IndexOf(Dashes, labelStart, StringComparison.Ordinal);
                if (labelEnd < 0)
                    break;
                string label = encoded.Substring(labelStart, labelEnd - labelStart);
                string endMarker = Dashes + "END " + label + Dashes;
                int end = encoded.IndexOf(endMarker, labelEnd, StringComparison.Ordinal);
                if (end < 0)
                    break;
                offset = end + endMarker.Length;
                if (!Accepts(label))
                    continue;
                try
                {
                    decoded = Convert.FromBase64String(encoded.Substring(labelEnd + Dashes.Length, end - labelEnd - Dashes.Length));
                    return true;
                }
                catch (FormatException)
                {
                }
            }
            offset = encoded.Length;
            return false;
        }
    }

    /// <summary>
    /// Reads the assets of one type from PEM text (the controller's store files and the files the user
    /// picks hold PEM); data is that text's bytes.
    /// </summary>
    public abstract class X509AssetParserBase : IX509AssetParser
    {
        public abstract X509AssetType Type { get; }

        public IEncodingStrategy Encoding { get; set; }

        protected X509AssetParserBase(IEncodingStrategy encoding)
        {
            Encoding = encoding;
        }

        public IEnumerable<IX509Asset> Parse(ReadOnlyMemory<byte> data, X509AssetOrigin origin)
            => Parse(System.Text.Encoding.ASCII.GetString(data.ToArray()), origin);

        public IEnumerable<IX509Asset> Parse(string contents, X509AssetOrigin origin)
        {
            var raws = new List<byte[]>();
            int offset = 0;
            while (contents != null && Encoding.TryDecode(contents, ref offset, out var decoded))
                raws.Add(decoded);
            return Create(raws, origin);
        }

        protected abstract IEnumerable<IX509Asset> Create(List<byte[]> raws, X509AssetOrigin origin);
    }

    /// <summary>
    /// Certificates; a certificate issued by another one read with it becomes that one's child (one
    /// chain per root), and the roots are returned.
    /// </summary>
    public class CertificateParser : X509AssetParserBase
    {
        public override X509AssetType Type => X509AssetType.Certificate;

        public CertificateParser(IEncodingStrategy encoding) : base(encoding) { }

        protected override IEnumerable<IX509Asset> Create(List<byte[]> raws, X509AssetOrigin origin)
        {
            var certificates = new List<Certificate>();
            foreach (var raw in raws)
            {
                try { certificates.Add(new Certificate(new X509Certificate2(raw), origin)); }
                catch (System.Security.Cryptography.CryptographicException) { }
            }
            foreach (var certificate in certificates)
            {
                if (certificate.X509.HasPotentialIssuer(certificate.X509))
                    continue;
                var issuer = certificates.FirstOrDefault(c => c != certificate && c.Child == null && certificate.X509.HasPotentialIssuer(c.X509));
                if (issuer != null)
                {
                    issuer.Child = certificate;
                    certificate.IsChild = true;
                }
            }
            return certificates.Where(c => !c.IsChild).ToList();
        }

        /// <summary>A chain as X509Chain gives it (leaf first) as one certificate tree, its root on top.</summary>
        public static Certificate CreateFromChain(X509ChainElement[] elements, X509AssetOrigin origin)
        {
            Certificate child = null;
            foreach (var element in elements)
                child = new Certificate(element.Certificate, origin) { Child = child };
            return child;
        }
    }

    /// <summary>Private keys, kept as their raw bytes.</summary>
    public class KeyParser : X509AssetParserBase
    {
        public override X509AssetType Type => X509AssetType.PrivateKey;

        public KeyParser(IEncodingStrategy encoding) : base(encoding) { }

        protected override IEnumerable<IX509Asset> Create(List<byte[]> raws, X509AssetOrigin origin)
            => raws.Select(raw => (IX509Asset)new Key(raw, origin)).ToList();
    }
}
