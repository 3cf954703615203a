/*
 * Server variable that refers to another variable by FqName plus an offset. Write resolves the
 * name through the UidMapper and emits the UID and the offset as two UInt32 values; a name the
 * mapper cannot resolve throws instead of being written.
 */
using RALROVO.Core.Platforms;


namespace RALROVO.SharkPLC.ExecutableImage
{
    public class ServerVariableVMReference : ServerVariableBase
    {
        private FqNameAndOffset m_VariableAndOffset;

        public FqNameAndOffset VariableAndOffset
        {
            get { return m_VariableAndOffset; }
        }

        protected override ServerVariableType GetServerVariableType()
        {
            return ServerVariableType.VariableRef;
        }

        /// <summary>
        /// The 8 given to the base matches the two UInt32 values written below.
        /// </summary>
        public ServerVariableVMReference(SharkExecutableImage image, FqNameAndOffset variableAndOffset) 
            : base(image, 8, "")
        {
            m_VariableAndOffset = variableAndOffset;
        }

        public ServerVariableVMReference(SharkExecutableImage image)
            : base(image, 8, "")
        {
            // The default leaves VariableFqName null and Offset 0.
            m_VariableAndOffset = default(FqNameAndOffset);
        }

        protected override void WriteDescendantSpecificData(System.IO.BinaryWriter bw, UidMapper uidMapper,
            ImagePartSimpleInfo partInfo)
        {
            // UID == MaxInt - non existing variable or error
            uint serverVarUid = uidMapper.GetUidByFqName(m_VariableAndOffset.VariableFqName);
            if (serverVarUid != System.UInt32.MaxValue)
            {
                GenericBitConverter.WriteUInt32(Image.Endianness, serverVarUid, bw);
                GenericBitConverter.WriteUInt32(Image.Endianness, m_VariableAndOffset.Offset, bw);
            }
            else
			{
				throw new System.ArgumentException($"{nameof(ServerVariableVMReference)}: UID for variable {m_VariableAndOffset.VariableFqName} doesn't exists");
			}
		}

        protected override void ReadDescendantSpecificData(System.IO.BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            // Both UInt32 values are read so that the stream moves past the eight bytes Write
            // produced.
            uint serverVarUid = GenericBitConverter.ReadUInt32(Image.Endianness, br);
            uint offset = GenericBitConverter.ReadUInt32(Image.Endianness, br);
        }
    }
}
