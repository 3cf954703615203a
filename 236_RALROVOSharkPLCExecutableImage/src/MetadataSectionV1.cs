/*
 * Version 1 metadata: a string-to-string dictionary written as an Int32 pair count followed by
 * each key and value as terminated strings. It is read back in the same order after being cleared.
 * Keys are unique, so adding an existing key throws from Dictionary.Add.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage
{
    [Obsolete]
    public class MetadataSectionV1 : MetadataSection
    {
        Dictionary<string, string> m_Metadata;

        public MetadataSectionV1(SharkExecutableImage image)
            : base(image, 1)
        {
            m_Metadata = new Dictionary<string, string>();
        }

        public override void ClearAll()
        {
            m_Metadata.Clear();
        }

        public override void AddMeta(string key, string value)
        {
            m_Metadata.Add(key, value);
        }

        public override IEnumerable<KeyValuePair<string, string>> GetAllPairs()
        {
            // Hands out the live dictionary, so later changes show through to the caller.
            return m_Metadata;
        }

        public override void ReplaceMeta(string key, string value, bool canAdd)
        {
            // Absent keys are added only when canAdd is set; otherwise they are left absent.
            if (!m_Metadata.ContainsKey(key) & canAdd)
            {
                AddMeta(key, value);
            }
            else if (m_Metadata.ContainsKey(key))
            {
                m_Metadata[key] = value;
            }
        }

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            GenericBitConverter.WriteInt32(Image.Endianness, m_Metadata.Count, bw);
            foreach (var kv in m_Metadata)
            {
                GenericBitConverter.WriteTerminatedString(Image.Endianness, kv.Key, true, bw);
                // A null value is written as an empty string, so it reads back as empty, not null.
                GenericBitConverter.WriteTerminatedString(Image.Endianness, kv.Value != null ? kv.Value : "", true, bw);
            }
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            ClearAll();
            int count = GenericBitConverter.ReadInt32(Image.Endianness, br);
            // The comparison promotes both sides to long, so a negative count reads no pairs; a
            // key repeated in the stream throws in AddMeta.
            for (uint i = 0; i < count; i++)
            {
                string key = GenericBitConverter.ReadTerminatedString(Image.Endianness, true, br);
                string value = GenericBitConverter.ReadTerminatedString(Image.Endianness, true, br);
                AddMeta(key, value);
            }
        }
    }
}
