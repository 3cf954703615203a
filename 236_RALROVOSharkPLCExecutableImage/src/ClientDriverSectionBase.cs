/*
 * Holds the comm error and priority refresh variables shared by client-style driver sections, and
 * supplies the static helpers that write and read their group block. The block is the comm error
 * pointer, the priority refresh pointer, a 32-bit group count and then each group, all in the
 * image's byte order. Subclasses supply factories for device, group and variable addresses.
 * ReadGroupsHelper hands the driver on to VariableGroup.Read. IntegrationDevice reuses the same
 * helpers, so changing the block layout changes both kinds of section.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using RALROVO.Core.Platforms;


namespace RALROVO.SharkPLC.ExecutableImage
{
    public abstract class ClientDriverSectionBase : DriverSection
    {
        protected FqNameAndOffset m_CommErrorVariable;
        protected FqNameAndOffset m_PriorityRefreshVariable;

        public FqNameAndOffset CommErrorVariable
        {
            get { return m_CommErrorVariable; }
            set { m_CommErrorVariable = value; }
        }

        public FqNameAndOffset PrioRefreshVariable
        {
            get { return m_PriorityRefreshVariable; }
            set { m_PriorityRefreshVariable = value; }
        }

        protected ClientDriverSectionBase(ImagePartBase parent, FqNameAndOffset commErrorVariable,
            FqNameAndOffset prioRefreshVariable, ulong sectionCustomDataLikeVersion, uint sectionMarker) :
            base(parent, sectionCustomDataLikeVersion, sectionMarker)
        {
            this.m_CommErrorVariable = commErrorVariable;
            this.m_PriorityRefreshVariable = prioRefreshVariable;
        }

        /// <summary>
        /// Always 1 whatever the section version; DriverSection calls this from its constructor,
        /// before any subclass constructor body has run.
        /// </summary>
        protected override uint GetInfrastructureSubPartVersion(ulong sectionVersion)
        {
            return 1;
        }

        public abstract DeviceAddress CreateDeviceAddress();

        public abstract GroupAddress CreateGroupAddress(VariableGroup group);

        public abstract VariableAddress CreateVariableAddress(VariableGroup group);

        /// <summary>
        /// The variables are stored as 32-bit UIDs looked up by name through the image's UID
        /// mapper, so a variable with a positive offset cannot be expressed and is rejected before
        /// anything is written for it.
        /// </summary>
        internal static void WriteGroupsHelper(BinaryWriter bw, SharkExecutableImage image, ImagePartSimpleInfo partInfo, FqNameAndOffset commErrorVariable, FqNameAndOffset priorityRefreshVariable, ReadOnlyCollection<VariableGroup> variableGroups)
        {
            if (commErrorVariable.Offset > 0)
            {
                throw new ArgumentException("ClientDriverSectionBase - offset for CommError has to be zero");
            }
            uint commErrorVariablePointer = image.UidMapper.GetUidByFqName(commErrorVariable.VariableFqName, uint.MaxValue);
            GenericBitConverter.WriteUInt32(image.Endianness, commErrorVariablePointer, bw);

            if (priorityRefreshVariable.Offset > 0)
            {
                throw new ArgumentException("ClientDriverSectionBase - offset for PrioRefresh has to be zero");
            }
            uint priorityRefreshVariablePointer = image.UidMapper.GetUidByFqName(priorityRefreshVariable.VariableFqName, uint.MaxValue);
            GenericBitConverter.WriteUInt32(image.Endianness, priorityRefreshVariablePointer, bw);

            // Groups are counted first, skipping nulls, so the count matches the groups actually
            // written: for [g1, null, g2] the count is 2 and only g1 and g2 follow.
            uint varGroupCount = 0;
            foreach (VariableGroup group in variableGroups)
            {
                if (group != null)
                {
                    ++varGroupCount;
                }
            }

            GenericBitConverter.WriteUInt32(image.Endianness, varGroupCount, bw);

            foreach (VariableGroup group in variableGroups)
            {
                group?.Write(bw, image.UidMapper, partInfo);
            }
        }

        /// <summary>
        /// Mirrors WriteGroupsHelper field by field; the two pointers are read only to move past
        /// them and are not kept, and the list is cleared before the groups from the stream are
        /// added.
        /// </summary>
        internal static void ReadGroupsHelper(BinaryReader br, SharkExecutableImage image, ClientDriverSectionBase driver, ImagePartSimpleInfo partInfo, List<VariableGroup> variableGroups)
        {
            uint commErrorVariablePointer = GenericBitConverter.ReadUInt32(image.Endianness, br);
            uint priorityRefreshVariablePointer = GenericBitConverter.ReadUInt32(image.Endianness, br);

            uint varGroupCount = GenericBitConverter.ReadUInt32(image.Endianness, br);
            variableGroups.Clear();

            for (uint i = 0; i < varGroupCount; ++i)
            {
                VariableGroup group = VariableGroup.Read(driver, br, partInfo);

                variableGroups.Add(group);
            }
        }

        /// <summary>
        /// Does nothing when newGroups is null; otherwise each group gets its parent before it is
        /// appended, so the list holds only parented groups.
        /// </summary>
        internal static void AddVariableGroupsAndSetParent(ImagePartBase parent, List<VariableGroup> existingGroups, IEnumerable<VariableGroup> newGroups)
        {
            if (newGroups == null)
            {
                return;
            }
            foreach (VariableGroup group in newGroups)
            {
                // First set parent
                group.SetParent(parent);

                existingGroups.Add(group);
            }
        }
    }
}
