/*
 * Writes a BACnet client device address into the executable image in the image's endianness. The
 * base device-address fields come first, then a 16-bit address index, then a 32-bit device object
 * id. Two instances compare equal when their address and device object id match.
 */
using RALROVO.Core.Platforms;
using System;
using System.IO;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Bacnet;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Bacnet
{
    public class BacnetDeviceAddress : DeviceAddress
    {
        IBacnetAddress m_BacnetAddress;
        uint m_DeviceObjectId;
        uint m_BacnetAddressIndex;

        public IBacnetAddress BacnetAddress { get => m_BacnetAddress; set => m_BacnetAddress = value; }
        /// <summary>
        /// Only the low 16 bits of this index reach the image, because Write stores it as a 16-bit
        /// value.
        /// </summary>
        internal uint BacnetAddressIndex { get => m_BacnetAddressIndex; set => m_BacnetAddressIndex = value; }
        public uint DeviceObjectId { get => m_DeviceObjectId; set => m_DeviceObjectId = value; }

        public BacnetDeviceAddress(ClientDriverSection driver) : base(driver)
        {
        }

        override public void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            base.Write(bw, partInfo);
            GenericBitConverter.WriteUInt16(Image.Endianness, (ushort)m_BacnetAddressIndex, bw);
            GenericBitConverter.WriteUInt32(Image.Endianness, m_DeviceObjectId, bw);
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
        }

        public override bool Equals(object obj)
        {
            if (obj is BacnetDeviceAddress)
            {
                BacnetDeviceAddress s = obj as BacnetDeviceAddress;
                // BacnetAddressIndex is not compared, so two addresses with the same address and
                // object id are equal even when their indexes differ.
                return this.m_BacnetAddress.Equals(s.BacnetAddress)
                    && this.DeviceObjectId.Equals(s.DeviceObjectId);
            }
            else
            {
                return false;
            }
        }

    }
}
