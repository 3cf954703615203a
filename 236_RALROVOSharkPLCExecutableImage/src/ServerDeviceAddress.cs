/*
 * Base for an image part describing one server device: an optional OEM parameter table, an address
 * whose encoding subclasses supply, and a list of server variables. Write and Read follow the same
 * order. That order is the parameter table (only when the part's InfrastructureSubPartsVersion is
 * 4 or higher), the device address, a UInt32 variable count, then each variable's record. On read,
 * each variable is created from a leading type byte and given a new address from
 * CreateServerVariableAddress before its own Read runs.
 */
using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public abstract class ServerDeviceAddress : ImagePartBase
    {
        readonly OemParametersMapping m_ParametersMapping;
        public OemParametersMapping ParametersMapping => m_ParametersMapping;

        /// <summary>
        /// Entries may be null, and Write skips them.
        /// </summary>
        List<ServerVariableBase> m_Variables;
        public List<ServerVariableBase> Variables
        {
            get => m_Variables;
            set => m_Variables = value;
        }

        protected ServerDeviceAddress(SharkExecutableImage image) : base(image)
        {
            m_ParametersMapping = new OemParametersMapping(this);
            m_Variables = new List<ServerVariableBase>();
        }

        public virtual void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            // The parameter table exists only from sub-part version 4. Read tests the same
            // version, so both sides agree on whether the table is present.
            if (partInfo.InfrastructureSubPartsVersion >= 4)
            {
                if (m_ParametersMapping is null)
                {
                    throw new ArgumentNullException(nameof(m_ParametersMapping));
                }

                m_ParametersMapping.Write(bw, partInfo);
            }

            WriteAddress(bw, uidMapper, partInfo);

            // Nothing is written for null entries, so they are left out of the count to keep the
            // reader aligned.
            GenericBitConverter.WriteUInt32(Image.Endianness, (uint)m_Variables.Count(v => v != null), bw);
            // Each variable writes its own type byte first, and Read uses that byte to choose the
            // class.
            foreach (var variable in Variables)
            {
                variable?.Write(bw, uidMapper, partInfo);
            }
        }

        public virtual void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            if (partInfo.InfrastructureSubPartsVersion >= 4)
            {
                if (m_ParametersMapping is null)
                {
                    throw new ArgumentNullException(nameof(m_ParametersMapping));
                }

                m_ParametersMapping.Read(br, partInfo);
            }

            ReadAddress(br, partInfo);

            //variables read
            uint variablesCount = GenericBitConverter.ReadUInt32(Image.Endianness, br);
            // The list's capacity is taken from the stored count.
            m_Variables = new List<ServerVariableBase>((int)variablesCount);
            for (uint i = 0; i < variablesCount; i++)
            {
                ServerVariableType type = (ServerVariableType)GenericBitConverter.ReadUInt8(Image.Endianness, br);
                ServerVariableBase sv = null;
                // Codes other than the four listed produce no object. In that case nothing more is
                // read for the entry, and the list ends up shorter than the stored count.
                switch (type)
                {
                    case ServerVariableType.Constant:
                        sv = new ServerVariableConstant(Image);
                        break;
                    case ServerVariableType.MetadataValue:
                        sv = new ServerVariableMetadata(Image);
                        break;
                    case ServerVariableType.Variable:
                        sv = new ServerVariableVM(Image);
                        break;
                    case ServerVariableType.VariableRef:
                        sv = new ServerVariableVMReference(Image);
                        break;
                }

                if (sv != null)
                {
                    // The address object comes from the subclass, so each device type supplies its
                    // own address encoding.
                    sv.Address = CreateServerVariableAddress();
                    sv.Read(br, partInfo);
                    m_Variables.Add(sv);
                }
            }
        }

        /// <summary>
        /// Subclass hooks: the device address is written and read between the parameter table and
        /// the variable count.
        /// </summary>
        protected abstract void WriteAddress(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo);
        protected abstract void ReadAddress(BinaryReader br, ImagePartSimpleInfo partInfo);
        protected abstract ServerVariableAddress CreateServerVariableAddress();
    }
}
