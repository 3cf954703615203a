/*
 * Gives a Piranha variable group an address made only of its offset, which Write stores as a
 * signed 32-bit integer in the image's endianness.
 */
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Piranha
{
    /////////////////////////////////////////////////////////////////////////////
    //
    //
    public class PiranhaGroupAddress : GroupAddress
    {
        ////////////////////////////fields/////////////////////////////////////
        //
        //
        private int m_GroupOffset;


        /////////////////////////////////////////////////////////////////////
        //
        //
        public PiranhaGroupAddress(VariableGroup group, int groupOffset)
            :base(group)
        {
            // The offset is kept as given; no range check is made here, and Write emits it
            // unchanged.
            m_GroupOffset = groupOffset;
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            // Exactly four bytes are written, and partInfo plays no part, so this layout does not
            // vary with the section version.
            GenericBitConverter.WriteInt32(this.Image.Endianness, m_GroupOffset, bw);
        }


        // The reading the group address base asks for; only the writing is implemented, as in the other
        // client addresses here
        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            throw new System.NotImplementedException();
        }
    }
}
