/*
 * Serializes a device address as a 32-bit device id followed by its OEM parameters mapping, both
 * in the image's byte order. Read and Write mirror each other, so the field order here is the
 * on-image layout, and subclasses that override either method must keep the two base fields first.
 */
using System;
using System.IO;
using RALROVO.Core.Platforms;


namespace RALROVO.SharkPLC.ExecutableImage
{
    public abstract class DeviceAddress : ImagePartBase
    {
        uint m_DeviceId;
        readonly OemParametersMapping m_ParametersMapping;

        public uint DeviceId
        {
            get { return m_DeviceId; }
            set { m_DeviceId = value; }
        }

        public OemParametersMapping ParametersMapping
        {
            get { return m_ParametersMapping; }
        }

        public DeviceAddress(ClientDriverSectionBase driver) : base(driver)
        {
            m_ParametersMapping = new OemParametersMapping(this);
        }

        /// <summary>
        /// The id is written before the mapping and Read consumes them in that same order, so
        /// changing one method without the other misaligns every later field.
        /// </summary>
        public virtual void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            GenericBitConverter.WriteUInt32(Image.Endianness, m_DeviceId, bw);
            if (m_ParametersMapping != null)
            {
                m_ParametersMapping.Write(bw, partInfo);
            }
            else
            {
                throw new System.ArgumentNullException("m_ParametersMapping");
            }
        }

        public virtual void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            m_DeviceId = GenericBitConverter.ReadUInt32(Image.Endianness, br);
            if (m_ParametersMapping != null)
            {
                m_ParametersMapping.Read(br, partInfo);
            }
            else
            {
                throw new System.ArgumentNullException("m_ParametersMapping");
            }
        }
    }
}
