/*
 * Serializes a group of variable addresses that belongs to a client driver, and rebuilds such a
 * group from a binary reader. Write emits these parts in order: a group type byte, the
 * type-specific parameters, the group address, the type-specific attributes, the custom attributes
 * when the sub-part version is at least 2, and finally the variable addresses. Read consumes the
 * same sequence and uses the type byte to pick the subclass. It asks the driver to create address
 * objects, which then parse their own fields. Addresses are linked back to their group through
 * SetParent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public abstract class CommunicationGroup : ImagePartBase
    {
        #region Properties

        public GroupAddress GroupAddress
        {
            get { return m_GroupAddress; }
            // Reparents an address that belongs elsewhere before storing it. A null value throws
            // on the Parent access, so the group address can't be cleared through this setter.
            set
            {
                if (value.Parent != this)
                {
                    value.SetParent(this);
                }

                m_GroupAddress = value;
            }
        }

        public ReadOnlyCollection<VariableAddress> VariableAddresses
        {
            get { return m_VariableAddresses.AsReadOnly(); }
        }

        public List<CustomAttribute> CustomAttributes
        {
            // Unlike VariableAddresses, this returns the live list, so callers add or remove
            // custom attributes directly. Write emits them in list order.
            get { return m_CustomAttributes; }
        }

        #endregion Properties

        #region Attributes

        private GroupAddress m_GroupAddress;
        private readonly List<VariableAddress> m_VariableAddresses = new List<VariableAddress>();
        private readonly List<CustomAttribute> m_CustomAttributes = new List<CustomAttribute>();

        #endregion Attributes

        #region C'tor

        internal CommunicationGroup(ClientDriverSectionBase driver)
          : base(driver)
        {
        }

        protected CommunicationGroup(ClientDriverSectionBase driver, FqNameAndOffset groupCommError,
          FqNameAndOffset groupCommTimestamp, FqNameAndOffset groupCommBlock, FqNameAndOffset forceComm) :
          this(driver)
        {
        }

        #endregion C'tor

        #region Methods

        protected abstract GroupType GetGroupType();

        public void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            // Checked before any byte is written, so a group without an address fails without
            // leaving a partial record in the stream.
            if (m_GroupAddress == null)
                throw new ArgumentNullException("GroupAddress");

            GenericBitConverter.WriteUInt8(this.Image.Endianness, (byte)GetGroupType(), bw);

            WriteGroupTypeSpecificParameters(bw, uidMapper, partInfo);
            m_GroupAddress.Write(bw, partInfo);

            WriteGroupTypeSpecificAttributes(bw, uidMapper, partInfo);
            // Read applies the same version test, so writer and reader must use the same sub-part
            // version. At version 1, the count and the (index, name) entries are left out and any
            // attributes are dropped.
            if (partInfo.InfrastructureSubPartsVersion >= 2)
            {
                GenericBitConverter.WriteUInt32(this.Image.Endianness, (uint)m_CustomAttributes.Count, bw);
                for (int loopVarIndex = 0; loopVarIndex < m_CustomAttributes.Count; loopVarIndex++)
                {
                    GenericBitConverter.WriteUInt32(this.Image.Endianness, m_CustomAttributes[loopVarIndex].Index, bw);
                    m_CustomAttributes[loopVarIndex].FqName.Write(this.Image.Endianness, bw, uidMapper);
                }
            }
            
            GenericBitConverter.WriteUInt32(this.Image.Endianness, (uint)m_VariableAddresses.Count, bw);
            foreach (VariableAddress varaddr in m_VariableAddresses)
            {
                varaddr.Write(bw, uidMapper, partInfo);
            }
        }

        protected abstract void WriteGroupTypeSpecificParameters(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo);
        protected abstract void WriteGroupTypeSpecificAttributes(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo);

        internal static CommunicationGroup Read(ClientDriverSectionBase driver, BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            CommunicationGroup group;
            GroupType grouptype = (GroupType)GenericBitConverter.ReadUInt8(driver.Image.Endianness, br);
            switch (grouptype)
            {
                case GroupType.ReadOnly:
                    group = new ReadOnlyVariableGroup(driver);
                    break;
                case GroupType.WriteOnly:
                    group = new WriteOnlyVariableGroup(driver);
                    break;
                case GroupType.Function:
                    group = new FunctionGroup(driver);
                    break;
                default:
                    // Only the type bytes 0, 1 and 2 are known. Any other value stops parsing
                    // here, right after the type byte has been consumed.
                    throw new ArgumentException("Undefined group type");
            }

            group.SetParent(driver);

            group.ReadGroupTypeSpecificParameters(br, partInfo);
            // The driver, not the group, decides which address class is created, so each driver
            // supplies its own address format. The address then reads its own fields from the
            // stream.
            group.m_GroupAddress = driver.CreateGroupAddress(group);
            group.m_GroupAddress.Read(br, partInfo);

            group.ReadGroupTypeSpecificAttributes(br, partInfo);
            if (partInfo.InfrastructureSubPartsVersion >= 2)
            {
                group.m_CustomAttributes.Clear();
                uint customAttributesCnt;
                // A stored count of zero skips the loop and leaves the list empty. Each entry is a
                // uint index followed by a name with offset.
                for (customAttributesCnt = GenericBitConverter.ReadUInt32(driver.Image.Endianness, br); customAttributesCnt > 0; customAttributesCnt--)
                {
                    uint idx = GenericBitConverter.ReadUInt32(driver.Image.Endianness, br);
                    FqNameAndOffset fqName = new FqNameAndOffset();
                    fqName.Read(driver.Image.Endianness, br);
                    group.m_CustomAttributes.Add(new CustomAttribute(idx, fqName));

                }
            }
            group.m_VariableAddresses.Clear();
            uint count;
            // Counts down from the stored value, so the uint never wraps, and a count of 0 adds no
            // addresses.
            for (count = GenericBitConverter.ReadUInt32(driver.Image.Endianness, br); count > 0; count--)
            {
                VariableAddress address = driver.CreateVariableAddress(group);
                address.Read(br, partInfo);
                address.SetParent(group);
                group.m_VariableAddresses.Add(address);
            }

            return group;
        }

        protected abstract void ReadGroupTypeSpecificParameters(BinaryReader br, ImagePartSimpleInfo partInfo);

        protected abstract void ReadGroupTypeSpecificAttributes(BinaryReader br, ImagePartSimpleInfo partInfo);

        public void AddVariables(IEnumerable<VariableAddress> variables)
        {
            // Materializes the sequence once, so a lazily built sequence isn't enumerated twice
            // and can't yield different instances for SetParent and for AddRange. A null argument
            // throws from ToArray.
            IEnumerable<VariableAddress> enumerable = variables as VariableAddress[] ?? variables.ToArray();
            foreach (VariableAddress variable in enumerable)
            {
                variable.SetParent(this);
            }
            m_VariableAddresses.AddRange(enumerable);
        }

        public void SortVariables(Comparison<VariableAddress> comparison)
        {
            m_VariableAddresses.Sort(comparison);
        }

        public override string ToString()
        {
            return String.Format("{0} - VarCount: {1}, GAddress: {2}", GetGroupType(), m_VariableAddresses.Count, m_GroupAddress);
        }

        #endregion Methods

        /// <summary>
        /// Stored as one byte with the implicit values ReadOnly 0, WriteOnly 1 and Function 2.
        /// Reordering the members would change how existing images are read.
        /// </summary>
        protected enum GroupType : byte
        {
            ReadOnly,
            WriteOnly,
            Function,
        }
    }
}
