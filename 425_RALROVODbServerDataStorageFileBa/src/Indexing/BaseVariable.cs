/*
 * Holds the header fields of a variable record in a stream: its name, the positions of its first
 * and last regions, and the positions of its left and right neighbour records. DeserializeBase
 * seeks to the record position given at construction and checks the type flag. It then reads the
 * name and the positions, and flag bits decide which optional positions are present. Any position
 * that is absent stays 0.
 */
using System;
using System.IO;
using RALROVO.Db.Server.Infrastructure.FileBackend;

namespace RALROVO.Db.Server.DataStorage.FileBackend.Indexing {
    internal class BaseVariable {
        private readonly uint m_ElmPos;
        private string m_InnerId;
        private uint m_FirstRegionPos;
        private uint m_LastRegionPos;
        private uint m_LeftVariablePos;
        private uint m_RightVariablePos;

        internal BaseVariable(uint elmPos) {
            m_ElmPos = elmPos;
        }

        internal BaseVariable(string innerId) {
            if (string.IsNullOrEmpty(innerId)) {
                throw new ArgumentNullException("innerId");
            }
            m_InnerId = innerId;
        }

        internal BaseVariable() {
            m_InnerId = string.Empty;
        }

        internal uint ElmPos {
            get { return m_ElmPos; }
        }

        internal string InnerId {
            get { return m_InnerId; }
        }

        internal uint FirstRegionPos {
            get { return m_FirstRegionPos; }
        }

        internal uint LastRegionPos {
            get { return m_LastRegionPos; }
        }

        internal uint LeftVariablePos {
            get { return m_LeftVariablePos; }
        }

        internal uint RightVariablePos {
            get { return m_RightVariablePos; }
        }

        /// <summary>
        /// Reads fields in this order: the flag byte, the size-prefixed name, the first region
        /// position, the last region position unless bit 16 is set, the left position if bit 32 is
        /// set, and the right position if bit 64 is set. For example, flags 82 (2|16|64) read the
        /// name, the first position (which is also copied to last) and the right position.
        /// </summary>
        internal void DeserializeBase(Stream stream, VariableNameCache variableNameCache) {
            stream.Position = m_ElmPos;
            var flags = PersistenceHelpers.ReadByteFromStream(stream);
            if ((flags & 2) != 2) {
                throw new InvalidOperationException("Not element type: '" + ElmType.Variable + "'");
            }
            bool singlRegion = (flags & 16) == 16;
            bool leftNode = (flags & 32) == 32;
            bool rightNode = (flags & 64) == 64;
            m_InnerId = PersistenceHelpers.ReadSizeStringFromStream(stream);
            // An empty name is accepted only when the record has neither a left nor a right link.
            if (m_InnerId == "" && (leftNode | rightNode)) {
                throw new InvalidOperationException("Variable name is empty.");
            }
            if (variableNameCache != null) {
                m_InnerId = variableNameCache.GetUniqueName(m_InnerId);
            }
            m_FirstRegionPos = PersistenceHelpers.ReadUInt32FromStream(stream);
            if (singlRegion) {
                m_LastRegionPos = m_FirstRegionPos;
            }
            else {
                m_LastRegionPos = PersistenceHelpers.ReadUInt32FromStream(stream);
            }
            if (leftNode) {
                m_LeftVariablePos = PersistenceHelpers.ReadUInt32FromStream(stream);
            }
            if (rightNode) {
                m_RightVariablePos = PersistenceHelpers.ReadUInt32FromStream(stream);
            }
        }
    }
}
