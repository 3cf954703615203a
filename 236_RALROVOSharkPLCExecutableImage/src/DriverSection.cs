/*
 * Adds to ImageSection a version number for the section's infrastructure sub-parts, computed once
 * in the constructor by the subclass from the section version and afterwards readable and settable
 * through InfrastructureSubPartsVersion.
 */
namespace RALROVO.SharkPLC.ExecutableImage
{
    public abstract class DriverSection : ImageSection
    {
        protected uint m_InfrastructureSubPartsVersion;

        protected DriverSection(ImagePartBase parent, ulong sectionCustomDataLikeVersion, uint sectionMarker) :
            base(parent, sectionCustomDataLikeVersion, sectionMarker)
        {
            this.m_InfrastructureSubPartsVersion = this.GetInfrastructureSubPartVersion(sectionCustomDataLikeVersion);
        }

        protected abstract uint GetInfrastructureSubPartVersion(ulong sectionVersion);

        public uint InfrastructureSubPartsVersion
        {
            get => this.m_InfrastructureSubPartsVersion;
            set => this.m_InfrastructureSubPartsVersion = value;
        }
    }
}
