/*
 * Base for the metadata section, marked META, with a key/value API that each version implements.
 * ReadFromReader reads a section header, checks the marker and builds the matching version. It
 * parents that version to a stub image that only supplies the caller's endianness, then lets it
 * read its content.
 */
using RALROVO.Core.Hashes;
using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public abstract class MetadataSection : ImageSection
    {
        public abstract void ClearAll();
        public abstract void AddMeta(string key, string value);
        public abstract IEnumerable<KeyValuePair<string, string>> GetAllPairs();
        public abstract void ReplaceMeta(string key, string value, bool canAdd);

        public MetadataSection(SharkExecutableImage image, UInt64 sectionCustomDataLikeVersion)
            : base(image, sectionCustomDataLikeVersion, 0x4d455441)   // "META"
        {
        }

        public static MetadataSection ReadFromReader(Endianness endianness, BinaryReader br, bool alignTo8Bytes, WbXmlNotFoundTokenIdDelegate notFoundTokenId)
        {
            SectionInformation si = SharkExecutableImage.ReadSectionInfo(endianness, br, alignTo8Bytes);

            if (si.Marker == 0x4d455441)   // "META"
            {
                SharkExecutableImage stubImage = new SharkExecutableImage(endianness, 0, Guid.Empty, 0);
                MetadataSection ms = null;

                // Version 1 gives the key/value form and version 2 gives a WBXML metadata
                // document; any other version returns null and leaves the content unread.
                switch (si.SectionCustomDataLikeVersion)
                {
                    case 1:
                        ms = new MetadataSectionV1(stubImage);
                        break;
                    case 2:
                        MetadataDocument metaDoc = new MetadataDocument();
                        MetadataSectionV2.InitializeWbXmlParser(ref metaDoc);
                        metaDoc.NotFoundTokenId = notFoundTokenId;
                        ms = new MetadataSectionV2(stubImage, metaDoc);
                        break;
                }

                if (ms != null)
                {
                    // 16 is the header size that ImageSection.Write emits (4 for the marker, 4 for
                    // the length, 8 for the version), so the rest is content.
                    ms.ReadContent(br, (si.SectionLength - 16), false);
                }
                return ms;
            }
            else
            {
                throw new ArgumentException("Not a metadata section");
            }
        }

        
    }
}
