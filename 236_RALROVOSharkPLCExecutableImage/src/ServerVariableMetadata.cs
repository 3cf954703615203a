/*
 * Server variable whose value comes from a node of the image's metadata document. Its extra data
 * is the node path, made specific to a related variable and turned into numeric tokens by
 * WbXmlHelpers.TokenizeXPath against the metadata document. This data is written only when the
 * image's metadata is a MetadataSectionV2.
 */
using RALROVO.SharkPLC.ExecutableImage.WbXml;
using RALROVO.Core.Platforms;
using System;
using System.IO;
using System.Reflection.Emit;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public class ServerVariableMetadata : ServerVariableBase
    {
        /// <summary>
        /// Used as a composite format string, where {0} receives the related variable's uid and {1}
        /// its offset.
        /// </summary>
        private string m_NodePath;
        public string NodePath
        {
            get => m_NodePath;
            set => m_NodePath = value;
        }

        private FqNameAndOffset m_RelatedVariable;
        public FqNameAndOffset RelatedVariable
        {
            get => m_RelatedVariable;
            set => m_RelatedVariable = value;
        }

        protected override ServerVariableType GetServerVariableType()
        {
            return ServerVariableType.MetadataValue;
        }

        /// <summary>
        /// Starts with an empty path and type name and a default related variable.
        /// </summary>
        public ServerVariableMetadata(SharkExecutableImage image) : this(image, 0, "", "", default)
        {
        }

        public ServerVariableMetadata(SharkExecutableImage image, uint valueCacheSize, string typeFullName, string nodePath, FqNameAndOffset relatedVariable) 
                : base(image, valueCacheSize, typeFullName)
        {
            m_NodePath = nodePath;
            m_RelatedVariable = relatedVariable;
        }

        protected override void WriteDescendantSpecificData(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            // When the metadata is not a MetadataSectionV2, no bytes are written for this part,
            // not even the token count.
            if (Image.Metadata is MetadataSectionV2 mdSection)
            {
                MetadataDocument doc = mdSection.MetadataDocument;
                // An unknown name yields uint.MaxValue, which is then formatted into the path
                // unchanged.
                uint relatedVariableUid = uidMapper.GetUidByFqName(m_RelatedVariable.VariableFqName, uint.MaxValue);
                string specificNodePath = m_NodePath;
                try
                {
                    specificNodePath = string.Format(m_NodePath, relatedVariableUid, m_RelatedVariable.Offset);
                }
                catch (Exception) { }
                UInt32[] tokenized = WbXmlHelpers.TokenizeXPath(specificNodePath, doc);
                GenericBitConverter.WriteUInt16(Image.Endianness, (UInt16)tokenized.Length, bw);
                // Pads with zeros up to the next multiple of 4 of the stream length, so the UInt32
                // tokens start aligned. Example: length 10 gives (10 + 3) & ~3 = 12, so 2 zero
                // bytes are added; length 12 adds none.
                UInt32 cleanSpace = (UInt32)((bw.BaseStream.Length + 4 - 1) & ~(4 - 1)) - (UInt32)bw.BaseStream.Length;
                for (int i = 0; i < cleanSpace; i++)
                    GenericBitConverter.WriteUInt8(Image.Endianness, 0, bw);
                for (int i = 0; i < tokenized.Length; i++)
                    GenericBitConverter.WriteUInt32(Image.Endianness, tokenized[i], bw);
            }
        }

        protected override void ReadDescendantSpecificData(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            if (Image.Metadata is MetadataSectionV2 mdSection
                && mdSection.MetadataDocument is MetadataDocument doc)
            {
            }
        }
    }
}
