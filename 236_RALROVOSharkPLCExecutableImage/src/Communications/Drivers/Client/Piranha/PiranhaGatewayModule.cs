/*
 * Serializes a gateway module as its UInt16 type, a one-byte port count and then each port as a
 * UInt16 id, all in the given endianness.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Piranha
{
    /////////////////////////////////////////////////////////////////////////////
    //
    //
    public class PiranhaGatewayPortDescription
    {
        public ushort Id;


        /////////////////////////////////////////////////////////////////////
        //
        //
        public void Write(Endianness endianess, BinaryWriter bw)
        {
            // Each port takes exactly two bytes.
            GenericBitConverter.WriteUInt16(endianess, Id, bw);
        }
    }


    /////////////////////////////////////////////////////////////////////////////
    //
    //
    public class PiranhaGatewayModule
    {
        public ushort Type;
        public List<PiranhaGatewayPortDescription> Ports = new List<PiranhaGatewayPortDescription>();


        /////////////////////////////////////////////////////////////////////
        //
        //
        public void Write(Endianness endianess, BinaryWriter bw)
        {
            GenericBitConverter.WriteUInt16(endianess, Type, bw);
            // A null port list still writes a zero count byte, so the count field is present
            // either way; type 7 with ports 5 and 6 takes 2 + 1 + 2 + 2 = 7 bytes.
            if (Ports != null)
            {
                GenericBitConverter.WriteUInt8(endianess, (byte) Ports.Count, bw);
                for (int i=0; i<Ports.Count && i<256; i++)
                    Ports[i].Write(endianess, bw);
            }
            else
                GenericBitConverter.WriteUInt8(endianess, 0, bw);
        }
    }
}
