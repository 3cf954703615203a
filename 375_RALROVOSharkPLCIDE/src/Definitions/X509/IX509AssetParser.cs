using RALROVO.SharkPLC.IDE.Definitions.Certificates;
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.SharkPLC.IDE.Definitions.X509
{
    // System (a store's built-in certificate; the certificate row shows it in normal weight) is named by
    // the certificate view only; no parser gives it
    public enum X509AssetOrigin { Controller, External, System }
    public enum X509AssetType { Certificate, PrivateKey }

    /// <summary>
    /// Parses certificates or keys of a single type from bytes or text.
    /// </summary>
    public interface IX509AssetParser
    {
        X509AssetType Type { get; }

        /// <summary>
        /// Settable, so the text encoding can be switched without replacing the parser.
        /// </summary>
        IEncodingStrategy Encoding { get; set; }

        /// <summary>
        /// May yield several assets from one input.
        /// </summary>
        IEnumerable<IX509Asset> Parse(ReadOnlyMemory<byte> data, X509AssetOrigin origin);
        IEnumerable<IX509Asset> Parse(string contents, X509AssetOrigin origin);
    }
}
