/*
 * Binary form of variable references inside a driver's variable group. FqNameAndOffset is written
 * as a UID resolved from its name followed by an offset; on reading, the UID is stored and the
 * name is left untouched. VariableAddress adds a list of user-mapped variables, written as a count
 * followed by their resolved UIDs, and adds their number to the image-wide total when it is
 * constructed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using RALROVO.Core.Platforms;


#pragma warning disable 660,661

namespace RALROVO.SharkPLC.ExecutableImage
{
    public struct FqNameAndOffset
    {
        public String VariableFqName;
        /// <summary>
        /// Null until Read sets it; Write ignores it and resolves the UID from VariableFqName
        /// instead.
        /// </summary>
        public UInt32? Uid;
        public UInt32 Offset;

        public FqNameAndOffset(String variableFqName, UInt32 offset)
        {
            VariableFqName = variableFqName;
            Uid = null;
            Offset = offset;
        }

        public void Write(Endianness endian, System.IO.BinaryWriter bw, UidMapper uidMapper)
        {
            // Eight bytes in total: the UID, then the offset.
            UInt32 serverVarUid = uidMapper.GetUidByFqName(VariableFqName);
            GenericBitConverter.WriteUInt32(endian, serverVarUid, bw);
            GenericBitConverter.WriteUInt32(endian, Offset, bw);
        }


        public void Read(Endianness endian, System.IO.BinaryReader br)
        {
            Uid = GenericBitConverter.ReadUInt32(endian, br);
            Offset = GenericBitConverter.ReadUInt32(endian, br);
        }

        public override string ToString()
        {
            // "$$" and the empty name both print as Unknown. "Main.x" with offset 4 prints "Main.x
            // [Ofs: 4]", and with offset 0 just "Main.x".
            if ((VariableFqName != "$$") && (VariableFqName != ""))
            {
                if (Offset != 0)
                {
                    return string.Format(CultureInfo.InvariantCulture, "{0} [Ofs: {1}]", VariableFqName, Offset);
                }
                else
                {
                    return VariableFqName;
                }
            }
            else
            {
                return "Unknown";
            }
        }

        public static FqNameAndOffset Empty = new FqNameAndOffset("", 0);
    }


    public abstract class VariableAddress : ImagePartBase
    {
        private FqNameAndOffset m_VariableAndOffset;
        private List<string> m_UserMappedVariables;
        /// <summary>
        /// Filled by Read; the constructor and Write work with the names instead.
        /// </summary>
        internal List<UInt32> m_UserMappedVariablesAsUid;

        public FqNameAndOffset NameAndOffset
        {
            get { return m_VariableAndOffset; }
        }

        public IEnumerable<string> UserMappedVariables
        {
            get { return m_UserMappedVariables; }
        }

        public IEnumerable<UInt32> UserMappedVariableUids
        {
            get { return m_UserMappedVariablesAsUid; }
        }

        public VariableAddress(VariableGroup group, FqNameAndOffset variableAndOffset, IEnumerable<String> userMappedVariables)
            : base(group)
        {
            m_VariableAndOffset = variableAndOffset;

            if (userMappedVariables != null)
            {
                m_UserMappedVariables = new List<string>(userMappedVariables);
                // Each constructed instance adds its mapped count to the image total once, whether
                // or not it is later written.
                Image.IncreaseMappedVariablesTotalCount((uint)m_UserMappedVariables.Count);
            }
            else
            {
                m_UserMappedVariables = null;
            }
        }

        public virtual void Write(System.IO.BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            // A null list writes a count of 0. With two mapped names the address takes 8 + 4 + 2*4
            // = 20 bytes.
            List<UInt32> userMappedServerVars = new List<uint>();

            if (m_UserMappedVariables != null)
			{
				foreach (String serverVar in m_UserMappedVariables)
				{
					userMappedServerVars.Add(uidMapper.GetUidByFqName(serverVar));
				}
			}

            // Name and offset of variable value space
            m_VariableAndOffset.Write(Image.Endianness, bw, uidMapper);

            // Number of user mapped variables
            GenericBitConverter.WriteUInt32(Image.Endianness, (UInt32)(userMappedServerVars.Count), bw);

            // UIDs of user mapped variables
            foreach (UInt32 uint32 in userMappedServerVars)
            {
                // UID
                GenericBitConverter.WriteUInt32(Image.Endianness, uint32, bw);
            }
        }

        /// <summary>
        /// m_VariableAndOffset is a struct field, so calling Read on it fills the stored value in
        /// place; calling it through NameAndOffset would update only a copy.
        /// </summary>
        public virtual void Read(System.IO.BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            // Name and offset of variable value space
            m_VariableAndOffset.Read(Image.Endianness, br);

            UInt32 numberOfMappedVariables = GenericBitConverter.ReadUInt32(Image.Endianness, br);
            // A fresh list on each call, so reading again replaces the UIDs rather than appending
            // to them.
            m_UserMappedVariablesAsUid = new List<uint>();

            for (uint i = 0; i < numberOfMappedVariables; i++) 
			{
				UInt32 uid = GenericBitConverter.ReadUInt32(Image.Endianness, br);

				m_UserMappedVariablesAsUid.Add(uid);
			}
		}
    }
}
