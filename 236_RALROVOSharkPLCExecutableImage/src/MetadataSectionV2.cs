/*
 * Version 2 metadata, held as a MetadataDocument instead of key/value pairs, so each pair
 * operation throws InvalidOperationException. The section body is the document's WBXML bytes.
 * Reading either loads those bytes straight into the current document or, when there is no
 * document, keeps them until ProcessLoadedRawData supplies one.
 */
using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;


namespace RALROVO.SharkPLC.ExecutableImage
{
    public class MetadataSectionV2 : MetadataSection
    {
        private const string InvalidOperationOnThisVersion = "This version of the metadata section does not support this operation. Use the XML document.";

        /// <summary>
        /// Bytes read while no document was attached; null once they are loaded.
        /// </summary>
        byte[] m_LoadedRawData;
        MetadataDocument m_MetadataDocument;

        public MetadataDocument MetadataDocument { get { return m_MetadataDocument; } }

        public MetadataSectionV2(SharkExecutableImage image, MetadataDocument metadataDocument)
            : base(image, 2)
        {
            m_MetadataDocument = metadataDocument;
        }

        public override void ClearAll()
        {
            throw new InvalidOperationException(InvalidOperationOnThisVersion);
        }

        public override void AddMeta(string key, string value)
        {
            throw new InvalidOperationException(InvalidOperationOnThisVersion);
        }

        public override IEnumerable<KeyValuePair<string, string>> GetAllPairs()
        {
            throw new InvalidOperationException(InvalidOperationOnThisVersion);
        }

        public override void ReplaceMeta(string key, string value, bool canAdd)
        {
            throw new InvalidOperationException(InvalidOperationOnThisVersion);
        }

        public static void InitializeWbXmlParser(ref MetadataDocument wbDoc)
        {
            if (wbDoc != null)
            {
                // Registers the metadata token table on the given document; a null document is
                // left alone.
                RALROVO.SharkPLC.ExecutableImage.WbXml.WbXmlHelpers.PrepareWbXmlTokensForMetadata(wbDoc, 1);
            }
        }

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            GenericBitConverter.WriteBytes(m_MetadataDocument.GetBytes(), bw);
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            m_LoadedRawData = br.ReadBytes((Int32)sectionLength);
            if (m_MetadataDocument != null)
            {
                // The loaded bytes are dropped right away, so a later ProcessLoadedRawData does
                // nothing.
                m_MetadataDocument.Load(m_LoadedRawData);
                m_LoadedRawData = null;
            }
        }

        public void ProcessLoadedRawData(MetadataDocument newMetadataDocument)
        {
            // The document is switched only when bytes are pending; when nothing is pending, the
            // current document is kept and the new one is ignored.
            if (m_LoadedRawData != null)
            {
                m_MetadataDocument = newMetadataDocument;
                m_MetadataDocument.Load(m_LoadedRawData);
                m_LoadedRawData = null;
            }
        }

    }
}
