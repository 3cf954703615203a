/*
 * Holds the fixed addressing fields for one variable group of this driver and moves them into and
 * out of the executable image. Write and Read handle the same five fields in the same order and
 * widths, so a record written by one is read back by the other. Both use the image's endianness.
 */
using System;
using System.IO;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage.SmaNet;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SmaNet
{
    public class SmaNetGroupAddress : GroupAddress
    {
        /// <summary>
        /// These public fields are set by the constructor and overwritten by Read. Their types fix
        /// the byte widths used in Write and Read.
        /// </summary>
        public UInt16 m_DeviceAddress;
        public UInt32 m_SerialNumber;
        public UInt16 m_ChannelType;
        public Byte m_ChannelIndex;
        public UInt16 m_WriteCommand;

        /// <summary>
        /// Values are stored as given; no range checks are made here. Made for its variable group (236's
        /// section API).
        /// </summary>
        public SmaNetGroupAddress(VariableGroup group, 
                                    UInt16 deviceAddress, 
                                    UInt32 serialNumber, 
                                    UInt16 channelType, 
                                    Byte channelIndex, 
                                    UInt16 writeCommand)
            : base(group)
        {
            m_DeviceAddress = deviceAddress;
            m_SerialNumber = serialNumber;
            m_ChannelType = channelType;
            m_ChannelIndex = channelIndex;
            m_WriteCommand = writeCommand;
        }

        //------------------------------------------------------
        public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            // The record is 11 bytes: 2 (device address) + 4 (serial number) + 2 (channel type) +
            // 1 (channel index) + 2 (write command). Any change to this order or to a width needs
            // the same change in Read.
            GenericBitConverter.WriteUInt16(Image.Endianness, m_DeviceAddress, bw);
            GenericBitConverter.WriteUInt32(Image.Endianness, m_SerialNumber, bw);
            GenericBitConverter.WriteUInt16(Image.Endianness, m_ChannelType, bw);
            // This field is a single byte, so the endianness argument cannot change how it is
            // encoded.
            GenericBitConverter.WriteUInt8(Image.Endianness, m_ChannelIndex, bw);
            GenericBitConverter.WriteUInt16(Image.Endianness, m_WriteCommand, bw);
        }

        //------------------------------------------------------
        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            // Fields must be read in exactly the order and widths Write emits them. A mismatch
            // shifts every following field and misreads it.
            m_DeviceAddress = GenericBitConverter.ReadUInt16(Image.Endianness, br);
            m_SerialNumber = GenericBitConverter.ReadUInt32(Image.Endianness, br);
            m_ChannelType = GenericBitConverter.ReadUInt16(Image.Endianness, br);
            m_ChannelIndex = GenericBitConverter.ReadUInt8(Image.Endianness, br);
            m_WriteCommand = GenericBitConverter.ReadUInt16(Image.Endianness, br);
        }

    } //SmaNetGroupAddress

} //namespace
