/*
 * Writes the IEC 62056-21 client driver's parts into the executable image with GenericBitConverter
 * in the image's endianness. The section writes its read timeout and byte timeout ahead of the
 * base section content. Each group address holds a device address string and a baud rate, and can
 * also read them back. Each variable address appends type parameters, a value address string and
 * an order byte after the base variable-address fields.
 */
using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Iec62056
{
    public class Iec6205621GroupAddress : GroupAddress
    {
        string m_Address;
        uint m_BaudRate;

        public string Address { get => m_Address; set => m_Address = value; }
        public uint BaudRate { get => m_BaudRate; set => m_BaudRate = value; }

        public Iec6205621GroupAddress(VariableGroup group, string address, uint baudRate)
            : base(group)
        {
            m_Address = address;
            m_BaudRate = baudRate;
        }

        public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            // The address is written as a terminated string followed by a 32-bit baud rate. Read
            // takes them back in the same order, so the two methods must change together.
            GenericBitConverter.WriteTerminatedString(Image.Endianness, m_Address, false, bw);
            GenericBitConverter.WriteUInt32(Image.Endianness, m_BaudRate, bw);
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            m_Address = GenericBitConverter.ReadTerminatedString(Image.Endianness, false, br);
            m_BaudRate = GenericBitConverter.ReadUInt32(Image.Endianness, br);
        }
    }

    public class Iec6205621Section : ClientDriverSection
    {
        /// <summary>
        /// These defaults are replaced by the constructor arguments.
        /// </summary>
        TimeSpan m_ReadTimeout = TimeSpan.FromMilliseconds(1000);
        TimeSpan m_ByteTimeout = TimeSpan.FromMilliseconds(100);

        public Iec6205621Section(SharkExecutableImage image, string commErrorVariableFqName, string prioRefreshVariableFqName, ulong sectionCustomDataLikeVersion, TimeSpan readTimeout, TimeSpan byteTimeout)
            : base(image, commErrorVariableFqName, prioRefreshVariableFqName, sectionCustomDataLikeVersion, 1228224050u)
        {
            m_ReadTimeout = readTimeout;
            m_ByteTimeout = byteTimeout;
        }

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            // Timeouts go out as whole milliseconds in signed 32-bit ints, and the cast drops
            // fractions, so 1000.9 ms is written as 1000. Both timeouts precede the base section
            // content.
            GenericBitConverter.WriteInt32(Image.Endianness, (int)m_ReadTimeout.TotalMilliseconds, bw);
            GenericBitConverter.WriteInt32(Image.Endianness, (int)m_ByteTimeout.TotalMilliseconds, bw);

            base.WriteContent(bw, uidMapper);
        }

        public override DeviceAddress CreateDeviceAddress()
        {
            throw new NotImplementedException();
        }

        public override GroupAddress CreateGroupAddress(VariableGroup group)
        {
            throw new NotImplementedException();
        }

        public override VariableAddress CreateVariableAddress(VariableGroup group)
        {
            throw new NotImplementedException();
        }
    }

    public class Iec6205621VariableAddress : VariableAddress
    {
        IOTypeParameters m_TypeParameters;
        string m_ValueAddress;
        byte m_ValueOrder;

        public Iec6205621VariableAddress(VariableGroup group, FqNameAndOffset variableAndOffset, IEnumerable<string> userMappedVariables,
            IOTypeParameters typeParams, string valueAddress, byte valueOrder)
            : base(group, variableAndOffset, userMappedVariables)
        {
            m_TypeParameters = typeParams;
            m_ValueAddress = valueAddress;
            m_ValueOrder = valueOrder;
        }

        public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            base.Write(bw, uidMapper, partInfo);

            // The type parameters are written first, then the value address as a terminated
            // string, then the order byte.
            m_TypeParameters.Write(Image.Endianness, bw);
            GenericBitConverter.WriteTerminatedString(Image.Endianness, m_ValueAddress, false, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, m_ValueOrder, bw);
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override string ToString()
        {
            // Joins the value address and the order with a slash, so address A with order 2 gives
            // "A/2".
            return m_ValueAddress + "/" + m_ValueOrder.ToString();
        }
    }
}
