/*
 * Keeps the map between variable names and communication UIDs for a Shark executable image, and
 * turns it into a section or reads it back. When building, AddMapping and AddFixedMapping fill
 * name-keyed dictionaries. WriteContent then writes them sorted by communication UID, turning each
 * name into a VM UID through the UidMapper it receives. When loading, ReadContent rebuilds a VM
 * UID to communication UID map, looks up each variable in the image's parsed VM section to recover
 * its escaped name, and refills the name map through AddMapping. The fixed-mapping block is
 * written or read only when the section's custom version is above 1, which AddFixedMapping forces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.Utilities;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public class CommunicationUidSection : ImageSection
    {
        /// <summary>
        /// Keys are lower-cased full names, so lookups ignore case. Each value repeats the name
        /// together with its communication UID.
        /// </summary>
        private Dictionary<string, Mapping> m_FqNameToCommunicationUidMappings;
        /// <summary>
        /// Keyed by the fixed communication UID as decimal text, not by name. A second mapping for
        /// the same fixed UID is refused even under another name.
        /// </summary>
        private Dictionary<string, FixedMapping> m_FixedFqNameToCommunicationUidMappings;       //section version 2+
        /// <summary>
        /// Stays null until ReadContent runs. TryGetCommunicationUidByVmUid relies on that to tell
        /// a loaded section from one being built.
        /// </summary>
        private Dictionary<uint, uint> m_VmUidToCommUidMappings;
        /// <summary>
        /// Filled only by ReadContent. The key is the (VM UID, offset, length) triple, which as a
        /// struct compares field by field.
        /// </summary>
        private Dictionary<FixedUidMapping, uint> m_FixedVariableToCommUidMappings;     //section version 2+

        /// <summary>
        /// Only AddMapping raises it, and only when it adds a new name with a higher UID.
        /// </summary>
        private uint m_MaximalCommUid;

        /// <summary>
        /// Stays at 0xFFFFFFFF until it is set through the property or read from a version 2+
        /// section. WriteContent writes it as the first value of the fixed block.
        /// </summary>
        private uint m_BaseFixedCommUid =0xFFFFFFFF;                                            //section version 2+
        /// <summary>
        /// Base for conversion of FixesCommUids to CommUids used in VM and symbol configuretor.Must be be multiplied by 4, because every Fixed uid mhas its own internal order and its uid consists of increments of 4.
        /// </summary>
        public uint BaseFixedCommUid
        {
            get { return m_BaseFixedCommUid;}
            set { m_BaseFixedCommUid = value; }

        }

        public CommunicationUidSection(SharkExecutableImage image, ulong sectionVersion)
            : base(image, sectionVersion, 0x4349444Du)
        {
            // The two VM UID keyed maps are not created here; only ReadContent creates them.
            m_FqNameToCommunicationUidMappings = new Dictionary<string, Mapping>();
            m_FixedFqNameToCommunicationUidMappings = new Dictionary<string, FixedMapping>();
        }

        /// <summary>
        /// Maximal commUid counted from CommUidMappings
        /// </summary>
        public uint MaximalCommUid
        {
            get { return m_MaximalCommUid; }
        }

        public void ClearMapping()
        {
            m_FqNameToCommunicationUidMappings.Clear();
        }

        public void AddMapping(string fqName, uint commUid)
        {
            // The name is lower-cased before every lookup, so "Main.X" and "main.x" are the same
            // key.
            fqName = fqName.ToLowerInvariant();

            Mapping currentMapping;
            // Re-adding a name is accepted only with the same UID. Adding main.x as 5 twice is a
            // no-op, but adding it afterwards as 6 throws.
            if (!m_FqNameToCommunicationUidMappings.TryGetValue(fqName, out currentMapping))
            {
                m_FqNameToCommunicationUidMappings.Add(fqName, new Mapping(fqName, commUid));
                if (commUid > m_MaximalCommUid)
                {
                    m_MaximalCommUid = commUid;
                }
            }
            else
            {
                if (currentMapping.CommUid != commUid)
                {
                    throw new ArgumentException(string.Format("Saving different CommUID for the same symbol {0}", fqName));
                }
            }
        }

        public void AddFixedMapping(string fqName, uint fixedCommUid, uint vmUid, uint offset, uint length)
        {
            // Forces the version 2 layout, so WriteContent also emits the base UID and the fixed
            // mappings.
            m_SectionCustomDataLikeVersion = 2;
            string key = fixedCommUid.ToString();
            FixedMapping currentMapping;
            if (m_FixedFqNameToCommunicationUidMappings.TryGetValue(key, out currentMapping))
            {
                throw new FixedCommUidDuplicateException("Duplicate Fixed CommUID definition", currentMapping.CommUid, currentMapping.FqName);
            }
            else
            {
                // The name is stored as given, unlike in AddMapping. WriteContent passes it to the
                // UidMapper unchanged.
                m_FixedFqNameToCommunicationUidMappings.Add(key, new FixedMapping(fqName, fixedCommUid, offset, length));
            }
        }

        public void ReplaceMapping(string fqName, uint commUid)
        {
            fqName = fqName.ToLowerInvariant();

            // Unknown names are ignored, so this only changes the UID of an existing name and
            // never adds one. MaximalCommUid is not raised here.
            if (!m_FqNameToCommunicationUidMappings.ContainsKey(fqName))
            {
                return;
            }
            m_FqNameToCommunicationUidMappings[fqName] = new Mapping(fqName, commUid);
        }

        public bool TryGetCommunicationUidByFqName(string fqName, out uint commUid)
        {
            fqName = fqName.ToLowerInvariant();
            Mapping mapping;
            if (m_FqNameToCommunicationUidMappings.TryGetValue(fqName, out mapping))
            {
                commUid = mapping.CommUid;
                return true;
            }

            // 0 is returned on a miss, so callers must use the bool result to tell a miss from a
            // real UID 0.
            commUid = 0;
            return false;
        }

        public uint GetCommunicationUidByFqName(string fqName, bool throwIfException)
        {
            uint result;

            if (!TryGetCommunicationUidByFqName(fqName, out result))
            {
                if (throwIfException)
                {
                    throw new ArgumentException(string.Format("CommUidMapping : Missing CommUid for {0}", fqName));
                }
                // With throwIfException false, a missing name yields 0, which looks the same as a
                // mapping to UID 0.
                result = 0;
            }

            return result;
        }

        public string TryGetFqNameByCommunicationUid(uint uid)
        {
            // Linear scan over all mappings. The returned key is the lower-cased name, and an
            // empty string means that no mapping has that UID.
            foreach (KeyValuePair<string, Mapping> pair in m_FqNameToCommunicationUidMappings)
            {
                if (pair.Value.CommUid == uid)
                    return pair.Key;
            }

            return "";

        }

        public bool TryGetCommunicationUidByVmUid(uint uid, out uint commUid)
        {
            // Sections created for writing never get this map, so the lookup is refused rather
            // than reported as a miss.
            if (m_VmUidToCommUidMappings == null)
                throw new InvalidOperationException("Usable only on deserialized CommunicationUidSection");

            if (m_VmUidToCommUidMappings.TryGetValue(uid, out commUid))
            {
                return true;
            }
            commUid = 0;
            return false;
        }

        /// <summary>
        /// Ordered by CommUid alone, so List.Sort in WriteContent can order the records.
        /// </summary>
        private struct Mapping : IComparable<Mapping>
        {
            public string FqName;
            public uint CommUid;

            public Mapping(string fqName, uint commUid)
            {
                FqName = fqName;
                CommUid = commUid;
            }

            public int CompareTo(Mapping other)
            {
                return CommUid.CompareTo(other.CommUid);
            }

            public override string ToString()
            {
                return String.Format("{0} -> {1}", CommUid, FqName);
            }
        }

        //added for FixedCommUid
        private struct FixedMapping : IComparable<Mapping>
        {
            public string FqName;
            public uint CommUid;
            public uint Offset;
            public uint Length;

            public FixedMapping(string fqName, uint commUid, uint offset, uint length)
            {
                FqName = fqName;
                CommUid = commUid;
                Offset = offset;
                Length = length;
            }

            public int CompareTo(Mapping other)
            {
                return CommUid.CompareTo(other.CommUid);
            }

            public override string ToString()
            {
                return String.Format("{0} -> {1}:{2}/{3}", CommUid, FqName, Offset,Length);
            }
        }


        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            // Records are written sorted by communication UID, so the output does not depend on
            // the order in which AddMapping was called.
            List<Mapping> mappings = new List<Mapping>(m_FqNameToCommunicationUidMappings.Values);
            mappings.Sort();

            // Layout: a 32-bit count, then for each mapping its communication UID followed by the
            // VM UID that the UidMapper returns for the stored lower-cased name.
            GenericBitConverter.WriteUInt32(Image.Endianness, (uint)mappings.Count, bw);

            foreach (Mapping mapping in mappings)
            {
                GenericBitConverter.WriteUInt32(Image.Endianness, mapping.CommUid, bw);
                GenericBitConverter.WriteUInt32(Image.Endianness, uidMapper.GetUidByFqName(mapping.FqName), bw);
            }

            //section version 2
            if (m_SectionCustomDataLikeVersion > 1)
            {
                // Version 2 block: the base UID, a count, then four 32-bit values per fixed
                // mapping (fixed UID, VM UID, offset, length).
                GenericBitConverter.WriteUInt32(Image.Endianness, m_BaseFixedCommUid, bw);

                // Sorted ascending by fixed UID. The dictionary key already keeps these UIDs
                // unique.
                List<FixedMapping> fixedMappings = new List<FixedMapping>(m_FixedFqNameToCommunicationUidMappings.Values.Count);
                fixedMappings.AddRange(m_FixedFqNameToCommunicationUidMappings.Values); ;
                //following line added because sort doesn't work on FixedMapping
                fixedMappings.Sort((x, y) => x.CommUid!=y.CommUid?(x.CommUid >= y.CommUid ? 1 : -1):0); 
                GenericBitConverter.WriteUInt32(Image.Endianness, (uint)fixedMappings.Count, bw);
                
                foreach (FixedMapping fixedMapping in fixedMappings)
                {
                    GenericBitConverter.WriteUInt32(Image.Endianness, fixedMapping.CommUid, bw);
                    GenericBitConverter.WriteUInt32(Image.Endianness, uidMapper.GetUidByFqName(fixedMapping.FqName), bw);
                    GenericBitConverter.WriteUInt32(Image.Endianness, fixedMapping.Offset, bw);
                    GenericBitConverter.WriteUInt32(Image.Endianness, fixedMapping.Length, bw);
                    
                }
            }
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            // Both maps are recreated on each read, which also marks the section as loaded for
            // TryGetCommunicationUidByVmUid.
            m_VmUidToCommUidMappings = new Dictionary<uint, uint>();
            m_FixedVariableToCommUidMappings = new Dictionary<FixedUidMapping, uint>();

            uint mappingCnt = GenericBitConverter.ReadUInt32(Image.Endianness, br);
            for (uint i = 0; i < mappingCnt; ++i)
            {
                uint commUid = GenericBitConverter.ReadUInt32(Image.Endianness, br);
                uint vmUid = GenericBitConverter.ReadUInt32(Image.Endianness, br);

                // Dictionary.Add throws if the same VM UID appears twice in the stream.
                m_VmUidToCommUidMappings.Add(vmUid, commUid); // Simple UID -> CommUID

                // The VM image section must already be parsed, because each VM UID is resolved
                // here to its variable section to recover the name.
                VariableSection variableSection = Image.VmImageSection.ParsedImage.GetSectionForUID(vmUid) as VariableSection;
                if (variableSection == null)
                    throw new ArgumentException("VM UID is not a variable.");

                string fqName = NameHelper.GetStFullNameEscaped(variableSection);
                // Variables with an empty name keep only their VM UID entry. Named ones also go
                // through AddMapping, which lower-cases the name, rejects a conflicting UID and
                // raises MaximalCommUid.
                if (variableSection.Name != "")
                    AddMapping(fqName, commUid); // FqName -> CommUID
            }

            //section processing for version 2
            if (m_SectionCustomDataLikeVersion > 1)
            {
                // Fixed mappings read here go only into the VM UID keyed map; the name-keyed fixed
                // dictionary is not refilled.
                m_BaseFixedCommUid = GenericBitConverter.ReadUInt32(Image.Endianness, br);

                mappingCnt = GenericBitConverter.ReadUInt32(Image.Endianness, br);
                for (uint i = 0; i < mappingCnt; ++i)
                {
                    uint commUid = GenericBitConverter.ReadUInt32(Image.Endianness, br);
                    uint vmUid = GenericBitConverter.ReadUInt32(Image.Endianness, br);

                    uint offset = GenericBitConverter.ReadUInt32(Image.Endianness, br);
                    uint length = GenericBitConverter.ReadUInt32(Image.Endianness, br);

                    FixedUidMapping mapping = new FixedUidMapping(){ VmUID=vmUid,Offset=offset,Length=length};
                    m_FixedVariableToCommUidMappings.Add(mapping, commUid); // Simple vmUID -> CommUID
                }
            }
        }

        /// <summary>
        /// Key of the loaded fixed mappings. Two entries are equal only when VM UID, offset and
        /// length all match.
        /// </summary>
        public struct FixedUidMapping
        {
            public uint VmUID;
            public uint Offset;
            public uint Length;
        }
    }
}
