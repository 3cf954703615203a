/*
 * Keeps the devices and variable groups of a client driver section and moves the section's content
 * between the image and memory. WriteContent and ReadContent pass the comm error variable, the
 * priority refresh variable and the groups to the static helpers in ClientDriverSectionBase. They
 * use a part info built from the section version and the sub-part version. Devices are handled
 * separately by the protected WriteDevices and ReadDevices pair, which store a 16-bit count
 * followed by each device's own encoding. Every device or group added through this class gets this
 * section as its parent before it joins a list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using RALROVO.Core.Platforms;


namespace RALROVO.SharkPLC.ExecutableImage
{
    public abstract class ClientDriverSection : ClientDriverSectionBase
    {
        /// <summary>
        /// Both lists are created in the constructor and the fields are never reassigned, so only
        /// their contents change; callers see them through read-only wrappers.
        /// </summary>
        private readonly List<DeviceAddress> m_Devices;
        private readonly List<VariableGroup> m_VariableGroups;

        /// <summary>
        /// AsReadOnly wraps the live list, so a caller's view reflects later additions and clears.
        /// </summary>
        public ReadOnlyCollection<DeviceAddress> Devices
        {
            get { return m_Devices.AsReadOnly(); }
        }

        public ReadOnlyCollection<VariableGroup> VariableGroups
        {
            get { return m_VariableGroups.AsReadOnly(); }
        }

        /// <summary>
        /// Wraps each name with offset 0, which is the only offset WriteGroupsHelper accepts when
        /// the section is written.
        /// </summary>
        [Obsolete]
        protected ClientDriverSection(SharkExecutableImage image, string commErrorVariableFqName, string prioRefreshVariableFqName,
            ulong sectionCustomDataLikeVersion, uint sectionMarker) :
            this(image, new FqNameAndOffset(commErrorVariableFqName, 0), new FqNameAndOffset(prioRefreshVariableFqName, 0), sectionCustomDataLikeVersion, sectionMarker)
        {

        }

        protected ClientDriverSection(SharkExecutableImage image, FqNameAndOffset commErrorVariable, FqNameAndOffset prioRefreshVariable,
            ulong sectionCustomDataLikeVersion, uint sectionMarker) :
            base(image, commErrorVariable, prioRefreshVariable, sectionCustomDataLikeVersion, sectionMarker)
        {
            this.m_VariableGroups = new List<VariableGroup>();
            this.m_Devices = new List<DeviceAddress>();
        }

        /// <summary>
        /// Writes the device count as an unsigned 16-bit value in the image's byte order, then each
        /// device in list order; ReadDevices expects exactly this layout.
        /// </summary>
        protected void WriteDevices(BinaryWriter bw, ImagePartSimpleInfo simpleInfo)
        {
            if (this.m_Devices != null)
            {
                GenericBitConverter.WriteUInt16(Image.Endianness, (UInt16)this.m_Devices.Count, bw);

                foreach (DeviceAddress deviceAddr in this.m_Devices)
                {
                    deviceAddr.Write(bw, simpleInfo);
                }
            }
            else
            {
                GenericBitConverter.WriteUInt16(Image.Endianness, 0, bw);
            }
        }

        /// <summary>
        /// Replaces the current devices: the list is cleared before reading, so an exception part
        /// way leaves only the devices read so far.
        /// </summary>
        protected void ReadDevices(BinaryReader br, ImagePartSimpleInfo simpleInfo)
        {
            if (this.m_Devices != null)
            {
                this.m_Devices.Clear();
                UInt16 devNum = GenericBitConverter.ReadUInt16(Image.Endianness, br);
                for (UInt16 i = 0; i < devNum; i++)
                {
                    // Each device comes from the subclass factory so the concrete address type
                    // matches the driver; a null result stops the read with an exception.
                    DeviceAddress deviceAddress = CreateDeviceAddress();

                    if (deviceAddress != null)
                    {
                        // The parent is set before Read, the same order used when groups are
                        // added.
                        deviceAddress.SetParent(this);

                        deviceAddress.Read(br, simpleInfo);

                        this.m_Devices.Add(deviceAddress);
                    }
                    else
                    {
                        throw new ArgumentNullException(nameof(deviceAddress), "Returned value cannot be null");
                    }
                }
            }
            else
            {
                throw new NotSupportedException($"{nameof(this.m_Devices)} cannot be null");
            }
        }

        /// <summary>
        /// Writes the two variable pointers, a group count and the groups; the part info carries
        /// section length 0 and stripped set to false.
        /// </summary>
        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            WriteGroupsHelper(bw, Image, new ImagePartSimpleInfo(m_SectionCustomDataLikeVersion, 0, m_InfrastructureSubPartsVersion, false), m_CommErrorVariable, m_PriorityRefreshVariable, VariableGroups);
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            // Clears m_VariableGroups and refills it with the groups read for this section.
            ReadGroupsHelper(br, Image, this, new ImagePartSimpleInfo(m_SectionCustomDataLikeVersion, 0, m_InfrastructureSubPartsVersion, false), m_VariableGroups);
        }

        public void AddDevices(IEnumerable<DeviceAddress> devices)
        {
            // Copies the input once, so it is enumerated a single time for both the parent pass
            // and AddRange; an array is used as it is.
            IEnumerable<DeviceAddress> deviceArray = devices is DeviceAddress[] ? (DeviceAddress[])devices : new List<DeviceAddress>(devices).ToArray();
            foreach (DeviceAddress device in deviceArray)
            {
                device.SetParent(this);
            }

            this.m_Devices.AddRange(deviceArray);
        }

        public void AddVariableGroups(IEnumerable<VariableGroup> groups)
        {
            AddVariableGroupsAndSetParent(this, m_VariableGroups, groups);
        }
    }
}
