/*
 * Keeps a table from 16-bit parameter ids to 64-bit values and stores it in the image as two
 * parallel arrays. Write emits a count, then every id in ascending order, then every value in the
 * same order, with alignment calls between the sections. Read rebuilds the dictionary by pairing
 * the two arrays by position, and TryGetHash looks a value up by an OemParam id.
 */
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Emit;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public class OemParametersMapping : ImagePartBase
    {
        private readonly Dictionary<ushort, ulong> m_Mapping = new Dictionary<ushort, ulong>();
        public Dictionary<ushort, ulong> Mapping => m_Mapping;

        public OemParametersMapping(ImagePartBase parent) : base(parent)
        {

        }

        public virtual void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            if (m_Mapping is null)
            {
                throw new ArgumentNullException("m_ParametersMapping");
            }

            GenericBitConverter.WriteUInt32(Image.Endianness, (uint)m_Mapping.Count, bw);
            EnsureNextSectionAlignment(bw, 2);
            // Both loops sort by key, so the value at position i belongs to the id at position i.
            // Changing one ordering without the other would pair ids with the wrong values.
            foreach (var kvp in m_Mapping.OrderBy(x => x.Key))
            {
                GenericBitConverter.WriteUInt16(Image.Endianness, kvp.Key, bw);
            }
            // The alignment sizes 2 and 8 used here must match the MoveReadToNextAlignment calls
            // in Read.
            EnsureNextSectionAlignment(bw, 8);
            foreach (var kvp in m_Mapping.OrderBy(x => x.Key))
            {
                GenericBitConverter.WriteUInt64(Image.Endianness, kvp.Value, bw);
            }
        }

        public virtual void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            if (m_Mapping is null)
            {
                throw new ArgumentNullException("m_ParametersMapping");
            }

            // Clearing first makes Read replace the contents rather than merge into them. A
            // repeated id in the data makes Dictionary.Add throw.
            m_Mapping.Clear();

            uint mappingCount = GenericBitConverter.ReadUInt32(Image.Endianness, br);
            var ids = new ushort[mappingCount];
            var hashes = new ulong[mappingCount];
            MoveReadToNextAlignment(br, 2);
            for (uint idsIdx = 0; idsIdx < mappingCount; idsIdx++)
            {
                ids[idsIdx] = GenericBitConverter.ReadUInt16(Image.Endianness, br);
            }
            MoveReadToNextAlignment(br, 8);
            for (uint hashesIdx = 0; hashesIdx < mappingCount; hashesIdx++)
            {
                hashes[hashesIdx] = GenericBitConverter.ReadUInt64(Image.Endianness, br);
            }
            for (uint i = 0; i < mappingCount; i++)
            {
                m_Mapping.Add(ids[i], hashes[i]);
            }
        }

        /// <summary>
        /// Dictionary.Add throws when the id is already present.
        /// </summary>
        public void Add(ushort id, ulong value)
        {
            if (m_Mapping != null)
            {
                m_Mapping.Add(id, value);
            }
        }

        internal bool TryGetHash(OemParam paramId, out ulong hash)
        {
            // The enum value is cast to ushort for the lookup. A missing id returns false with
            // hash 0.
            if (m_Mapping.TryGetValue((ushort)paramId, out hash))
            {
                return true;
            }

            return false;
        }
    }
}
