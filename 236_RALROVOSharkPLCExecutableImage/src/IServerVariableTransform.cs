/*
 * Base type for server-variable transforms stored in the executable image. Write emits the
 * transformation id, as a UInt32 from infrastructure sub-part version 2 and as a single byte below
 * it, then a return-type byte for any nonzero id. ReadTransformation reads the id in the same
 * width, builds the matching subclass and lets that subclass's Read consume its own fields.
 */
using System.IO;
using RALROVO.Core.Platforms;


#pragma warning disable 660,661

namespace RALROVO.SharkPLC.ExecutableImage
{
    public class IServerVariableTransform : ImagePartBase
    {
        BuiltInTypeVmUids m_ReturnBuiltinType;

        public BuiltInTypeVmUids ReturnBuiltinType
        {
            get { return m_ReturnBuiltinType; }
            set { m_ReturnBuiltinType = value; }
        }

        /// <summary>
        /// Below sub-part version 2 only the low byte is written, so an id is kept intact there
        /// only if it is under 256.
        /// </summary>
        uint m_TransformationId;


        public IServerVariableTransform(SharkExecutableImage image, uint transformationId, BuiltInTypeVmUids returnBuiltinType)
            : base(image)
        {
            m_ReturnBuiltinType = returnBuiltinType;
            m_TransformationId = transformationId;
        }

        public virtual void Write(System.IO.BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            if (partInfo.InfrastructureSubPartsVersion >= 2)
            {
                GenericBitConverter.WriteUInt32(Image.Endianness, m_TransformationId, bw);
            }
            else
            {
                GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_TransformationId, bw);
            }
            // Id 0 carries no return type, so a NoneTransform takes one or four bytes in total.
            if (m_TransformationId != 0)
            {
                GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_ReturnBuiltinType, bw);
            }
        }

        /// <summary>
        /// The base has nothing past the id to read, and ReadTransformation has already consumed
        /// the id; subclasses override this to read their own fields.
        /// </summary>
        public virtual void Read(System.IO.BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            // Nothing to do here
        }

        public static IServerVariableTransform ReadTransformation(SharkExecutableImage image, System.IO.BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            uint transformationId = partInfo.InfrastructureSubPartsVersion >= 2 ? GenericBitConverter.ReadUInt32(image.Endianness, br) : GenericBitConverter.ReadUInt8(image.Endianness, br);
            IServerVariableTransform result = null;

            // Ids of 256 or more, and ids matching no case, yield null without reading any further
            // bytes.
            if (transformationId < 256)
            {
                switch ((ServerVariableTransform)transformationId)
                {
                    case ServerVariableTransform.None:
                        result = new NoneTransform(image);
                        break;
                    case ServerVariableTransform.Linear:
                        result = new LinearTransform(image);
                        break;
                    default:
                        result = null;
                        break;
                }
            }
            if (result != null)
            {
                result.Read(br, partInfo);
            }

            return result;
        }
    }
}
