/*
 * Serializes a read-only or write-only variable group in a fixed order: a type byte, the
 * subclass's parameters, the group address, the comm error, timestamp and block references,
 * ForceComm from sub-part version 3, custom attributes from version 2, and then every variable
 * address. Read follows the same order. It asks the driver to create the group address and
 * variable address objects and sets the parents on them. CustomAttribute pairs an index with a
 * variable reference.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Platforms;


namespace RALROVO.SharkPLC.ExecutableImage
{
    /// <summary>
    /// Immutable pair; Index and FqName only rename Item1 and Item2.
    /// </summary>
    public class CustomAttribute : Tuple<uint, FqNameAndOffset>
    {
        public uint Index
        {
            get { return Item1; }
        }
        public FqNameAndOffset FqName
        {
            get { return Item2; }
        }

        public CustomAttribute(uint index, FqNameAndOffset fqName)
            : base(index, fqName)
        {
        }
    }


    public abstract class VariableGroup : ImagePartBase
    {

        /// <summary>
        /// Stored as the group's first byte; Read throws on any other value.
        /// </summary>
        protected enum GroupType : byte
        {
            ReadOnly = 0,
            WriteOnly = 1,
        };

        protected abstract GroupType GetGroupType();
        protected abstract void WriteGroupTypeSpecificParameters(System.IO.BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo);
        protected abstract void ReadGroupTypeSpecificParameters(System.IO.BinaryReader br, ImagePartSimpleInfo partInfo);


        private GroupAddress m_GroupAddress;

        public GroupAddress GroupAddress
        {
            get { return m_GroupAddress; }
            // Reparents a new address to this group unless it already belongs here. Assigning null
            // clears the address, which makes Write throw.
            set
            {
                if ((value != null) && (value.Parent != this))
                {
                    value.SetParent(this);
                }
                m_GroupAddress = value;
            }
        }

        private List<VariableAddress> m_VariableAddresses;

        public System.Collections.ObjectModel.ReadOnlyCollection<VariableAddress> VariableAddresses
        {
            // Read-only view; additions go through AddVariables so that their parents get set.
            get { return m_VariableAddresses.AsReadOnly(); }
        }

        private FqNameAndOffset m_GroupCommError;
        private FqNameAndOffset m_GroupCommTimestamp;
        private FqNameAndOffset m_GroupCommBlock;
        private FqNameAndOffset m_ForceComm;

        public FqNameAndOffset CommError => m_GroupCommError;
        public FqNameAndOffset CommTimestamp => m_GroupCommTimestamp;
        public FqNameAndOffset CommBlock => m_GroupCommBlock;
        public FqNameAndOffset ForceComm => m_ForceComm;
        private List<CustomAttribute> m_CustomAttributes = new List<CustomAttribute>();
        /// <summary>
        /// The list itself is returned, so changes made by callers appear in the next Write.
        /// </summary>
        public List<CustomAttribute> CustomAttributes => m_CustomAttributes;

        /// <summary>
        /// Used by Read and by the public constructor; the four references stay at their default
        /// until they are set or read.
        /// </summary>
        internal VariableGroup(ClientDriverSectionBase driver)
            : base(driver)
        {
            m_VariableAddresses = new List<VariableAddress>();
        }

        public VariableGroup(ClientDriverSectionBase driver, FqNameAndOffset groupCommError, FqNameAndOffset groupCommTimestamp, FqNameAndOffset groupCommBlock, FqNameAndOffset forceComm)
            : this(driver)
        {
            m_GroupCommError = groupCommError;
            m_GroupCommTimestamp = groupCommTimestamp;
            m_GroupCommBlock = groupCommBlock;
            m_ForceComm = forceComm;
        }

        public void Write(System.IO.BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            if (m_GroupAddress == null)
            {
                throw new ArgumentNullException(nameof(GroupAddress));
            }

            // The type byte comes first so that Read can pick the subclass before reading anything
            // else.
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)GetGroupType(), bw);

            WriteGroupTypeSpecificParameters(bw, uidMapper, partInfo);
            m_GroupAddress.Write(bw, partInfo);
            m_GroupCommError.Write(Image.Endianness, bw, uidMapper);
            m_GroupCommTimestamp.Write(Image.Endianness, bw, uidMapper);
            m_GroupCommBlock.Write(Image.Endianness, bw, uidMapper);
            
            // These version gates must match Read's. For example, version 2 writes the custom
            // attributes but no ForceComm, and version 1 writes neither.
            if (partInfo.InfrastructureSubPartsVersion >= 3)
            {
                m_ForceComm.Write(Image.Endianness, bw, uidMapper);
            }
            
            if (partInfo.InfrastructureSubPartsVersion >= 2)
            {
                // A count, then for each attribute a UInt32 index and an 8-byte reference, so n
                // attributes take 4 + 12n bytes.
                GenericBitConverter.WriteUInt32(Image.Endianness, (uint)m_CustomAttributes.Count, bw);
                for (var i = 0; i < m_CustomAttributes.Count; i++)
                {
                    GenericBitConverter.WriteUInt32(Image.Endianness, m_CustomAttributes[i].Index, bw);
                    m_CustomAttributes[i].FqName.Write(Image.Endianness, bw, uidMapper);
                }
            }

            GenericBitConverter.WriteUInt32(Image.Endianness, (UInt32)(m_VariableAddresses.Count), bw);
            foreach (VariableAddress address in m_VariableAddresses)
            {
                address.Write(bw, uidMapper, partInfo);
            }
        }

        internal static VariableGroup Read(ClientDriverSectionBase driver, System.IO.BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            VariableGroup result = null;
            GroupType groupType = (GroupType)GenericBitConverter.ReadUInt8(driver.Image.Endianness, br);

            switch (groupType)
            {
                case GroupType.ReadOnly: result = new ReadOnlyVariableGroup(driver); break;
                case GroupType.WriteOnly: result = new WriteOnlyVariableGroup(driver); break;
                default:
                    // In debug builds the assertion fires first; in every build an
                    // ArgumentException follows.
                    System.Diagnostics.Debug.Assert(false);
                    throw new ArgumentException("Undefined group type");
            }

            // The parent is set before the subclass reads its parameters and before the driver
            // creates address objects for this group.
            result.SetParent(driver);
            result.ReadGroupTypeSpecificParameters(br, partInfo);

            // The driver picks the concrete address type. It is assigned straight to the field,
            // bypassing the GroupAddress setter.
            result.m_GroupAddress = driver.CreateGroupAddress(result);
            result.m_GroupAddress.Read(br, partInfo);

            // Struct fields, so each Read fills them in place.
            result.m_GroupCommError.Read(driver.Image.Endianness, br);
            result.m_GroupCommTimestamp.Read(driver.Image.Endianness, br);
            result.m_GroupCommBlock.Read(driver.Image.Endianness, br);
            
            if (partInfo.InfrastructureSubPartsVersion >= 3)
            {
                result.m_ForceComm.Read(driver.Image.Endianness, br);
            }

            if (partInfo.InfrastructureSubPartsVersion >= 2)
            {
                // Cleared first, so the list holds exactly the attributes that were read.
                result.m_CustomAttributes.Clear();
                uint count = GenericBitConverter.ReadUInt32(driver.Image.Endianness, br);
                for (uint i = 0; i < count; i++)
                {
                    uint index = GenericBitConverter.ReadUInt32(driver.Image.Endianness, br);
                    FqNameAndOffset fqName = new FqNameAndOffset();
                    fqName.Read(driver.Image.Endianness, br);
                    result.m_CustomAttributes.Add(new CustomAttribute(index, fqName));
                }
            }
            
            result.m_VariableAddresses.Clear();
            UInt32 numberOfVariableAddresses = GenericBitConverter.ReadUInt32(driver.Image.Endianness, br);

            for (UInt32 i = 0; i < numberOfVariableAddresses; i++)
            {
                // Each address is created by the driver for this group, read, then given its
                // parent and appended in stream order.
                VariableAddress address = driver.CreateVariableAddress(result);
                address.Read(br, partInfo);
                address.SetParent(result);
                result.m_VariableAddresses.Add(address);
            }

            return result;
        }

        public void AddVariables(IEnumerable<VariableAddress> variables)
        {
            // Enumerates the input once, reusing an array as it is, so the objects that get this
            // group as parent are the same ones added. A lazy sequence enumerated twice could
            // yield different instances.
            IEnumerable<VariableAddress> variablesArray = (variables as VariableAddress[]) ?? System.Linq.Enumerable.ToArray(variables);

            foreach (VariableAddress address in variablesArray)
            {
                address.SetParent(this);
            }

            m_VariableAddresses.AddRange(variablesArray);
        }


        /// <summary>
        /// Reorders the list in place, and Write emits the addresses in this order.
        /// </summary>
        public void SortVariables(Comparison<VariableAddress> comparison)
        {
            m_VariableAddresses.Sort(comparison);
        }

        public override string ToString()
        {
            // Type byte 0 shows as RD and any other value as WR.
            return String.Format("{0} - VarCount: {1}, GAddress: {2}", (byte)GetGroupType() == 0 ? "RD" : "WR", m_VariableAddresses.Count, m_GroupAddress.ToString());
        }
    }
}
