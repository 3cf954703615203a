/*
 * Writes one Piranha module record of fixed size: position, type, id, parent position and depth,
 * in that order.
 */
using System;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Piranha
{
    /////////////////////////////////////////////////////////////////////////////
    //
    //
    public class PiranhaRawModule
    {
        ////////////////////////////fields/////////////////////////////////////
        //
        //
        public byte Position;
        public ushort Type;
        public uint Id;
        public byte ParentPosition;
        public byte Depth;


        /////////////////////////////////////////////////////////////////////
        //
        //
        public void Write(Endianness endianness, System.IO.BinaryWriter bw)
        {
            // The record takes 1 + 2 + 4 + 1 + 1 = 9 bytes; multi-byte fields follow the
            // endianness passed in, so the order of these calls is the layout.
            GenericBitConverter.WriteUInt8(endianness, Position, bw);
            GenericBitConverter.WriteUInt16(endianness, Type, bw);
            GenericBitConverter.WriteUInt32(endianness, Id, bw);
            GenericBitConverter.WriteUInt8(endianness, ParentPosition, bw);
            GenericBitConverter.WriteUInt8(endianness, Depth, bw);
        }
    }
}
