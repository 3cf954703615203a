/*
 * Plain value holder for a section's version, its length, the version of its infrastructure
 * sub-parts and whether the image is stripped; the constructor only copies its four arguments into
 * the matching public fields.
 */
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public struct ImagePartSimpleInfo
    {
        public ImagePartSimpleInfo(ulong sectionVersion, uint sectionLength, ulong infrastructureSubPartsVersion, bool strippedImage)
        {
            SectionVersion = sectionVersion;
            SectionLength = sectionLength;
            InfrastructureSubPartsVersion = infrastructureSubPartsVersion;
            StrippedImage = strippedImage;
        }
        public ulong SectionVersion;
        public uint SectionLength;
        public ulong InfrastructureSubPartsVersion;
        public bool StrippedImage;
    }
}
