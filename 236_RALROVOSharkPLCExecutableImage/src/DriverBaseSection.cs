/*
 * Abstract ImageSection subtype that adds no members of its own.
 */
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public abstract class DriverBaseSection : ImageSection
    {
        /// <summary>
        /// Passes all three arguments unchanged to the ImageSection constructor and checks nothing
        /// itself.
        /// </summary>
        public DriverBaseSection(SharkExecutableImage image, ulong sectionCustomDataLikeVersion, uint sectionMarker)
            : base(image, sectionCustomDataLikeVersion, sectionMarker)
        {
        }
    }
}
