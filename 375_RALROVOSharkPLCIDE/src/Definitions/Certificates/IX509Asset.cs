/*
 * Exposes a certificate or private key as raw bytes with its origin and type, and encodes it as
 * text through a supplied strategy.
 */
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.Certificates
{
    public interface IX509Asset
    {
        ReadOnlyMemory<byte> RawData { get; }    
        
        X509.X509AssetOrigin Origin { get; }

        X509.X509AssetType Type { get; }

        string Encode(X509.IEncodingStrategy strategy);
    }
}
