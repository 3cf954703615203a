/*
 * Piranha data-point settings held as three byte properties whose getters and setters delegate to
 * static definitions declared in the constants part of this class, so values pass through
 * DataOffsetProperty, BitOffsetProperty and ByteCountProperty rather than backing fields.
 */
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public partial class PiranhaDataPointParameters: DataPointParameters
    {
        public byte DataOffset
        {
            get { return DataOffsetProperty.Get(this); }
            set { DataOffsetProperty.Set(this, value); }
        }

        public byte BitOffset
        {
            get { return BitOffsetProperty.Get(this); }
            set { BitOffsetProperty.Set(this, value); }
        }

        public byte ByteCount
        {
            get { return ByteCountProperty.Get(this); }
            set { ByteCountProperty.Set(this, value); }
        }

        /// <summary>
        /// Binds these parameters to the Piranha protocol by returning PiranhaProtocol.Key.
        /// </summary>
        public override Protocol DefiningProtocol
        {
            get { return PiranhaProtocol.Key; }
        }

        public PiranhaDataPointParameters()
        {
        }
    }
}
