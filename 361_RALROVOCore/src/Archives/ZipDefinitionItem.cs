/*
 * Pairs a file's full path on disk with its entry path inside a zip archive.
 */
using System.IO.Compression;
using System.ServiceModel;

namespace RALROVO.Core.Archives
{
    public struct ZipDefinitionItem
    {
        public string FullPathFileName;
        public string PathInZip;
    };
}
