/*
 * Converts asset bytes to text and back; TryDecode takes its read position by reference.
 */
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.X509
{
    public interface IEncodingStrategy
    {
        X509AssetType AssetType { get; }

        string Encode(ReadOnlyMemory<byte> data);

        bool TryDecode(string encoded, ref int offset, out byte[] decoded);
    }
}
