/*
 * Holds the list of profile associations that make up one data point's history settings. Clone
 * copies each association through its own Clone, and equality compares the arrays element by
 * element. Serialization writes the list only when it is present and reads an absent or empty list
 * back as null, so null is the single form of "no associations".
 */
using System;
using System.Linq;

using RALROVO.Core.Persistence.Serialization;

using RALROVO.SCADA.History.BasicPack;

namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2
{
    [SerializationGuid("721197A6-1CB5-4CE4-8658-124CEFFDF52D")]
    public struct TorsaRixSettingsValue : IRalrovoSerializable
    {
        public ProfileAssociation[] Associations { get => m_Associations; set => m_Associations = value; }

        public TorsaRixSettingsValue Clone()
        {
            TorsaRixSettingsValue result = new TorsaRixSettingsValue();
            if (m_Associations != null)
            {
                result.m_Associations = new ProfileAssociation[m_Associations.Length];
                for (int i = 0; i < m_Associations.Length; i++)
                {
                    // Each element is cloned so the copy can be changed without touching this
                    // value's associations; elements are expected to be non-null here.
                    result.m_Associations[i] = m_Associations[i].Clone();
                }
            }
            return result;
        }

        #region equatable behavior
        /// <summary>
        /// Null and an array compare unequal even when the array is empty. Otherwise the lengths
        /// must match and each position must be equal under ProfileAssociation's != operator, so
        /// order matters.
        /// </summary>
        public static bool operator ==(TorsaRixSettingsValue x, TorsaRixSettingsValue y)
        {
            if (x.m_Associations == null && y.m_Associations == null)
                return true;
            if (x.m_Associations == null || y.m_Associations == null)
                return false;
            if (x.m_Associations != null || y.m_Associations != null)
            {
                if (x.m_Associations.Length != y.m_Associations.Length)
                    return false;
                for (int pos = 0; pos < x.m_Associations.Length; pos++)
                    if (x.m_Associations[pos] != y.m_Associations[pos])
                        return false;
            }
            return true;
        }

        public static bool operator !=(TorsaRixSettingsValue x, TorsaRixSettingsValue y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is TorsaRixSettingsValue))
                return false;
            return this == (TorsaRixSettingsValue)obj;
        }

        /// <summary>
        /// Sums the element hashes in unchecked arithmetic, so overflow wraps instead of throwing,
        /// and a null array gives 0. Example: hashes 7 and -3 give 4 in either order.
        /// </summary>
        public override int GetHashCode()
        {
            if (m_Associations == null)
                return 0;

            unchecked
            {
                int result = 0;
                for (int i = 0; i < m_Associations.Length; i++)
                {
                    result = result + m_Associations[i].GetHashCode();
                }
                return result;
            }
        }
        #endregion

        public string DefaultName => "torsaRixSettingsValue";

        /// <summary>
        /// Default struct with a null array, which equals any other value whose array is null.
        /// </summary>
        public static readonly TorsaRixSettingsValue Empty = new TorsaRixSettingsValue();

        #region serialization
        public void ReadFrom(IReader reader)
        {
            var r = reader.ReadListOfAbstractObjects("http://dev.jalmedor.eu/scada/hist-props", "assocs", "a");
            // An empty list becomes null, matching WriteTo, which writes nothing for null. OfType
            // drops any entry that is not a ProfileAssociation.
            if (r == null || r.Count == 0)
                m_Associations = null;
            else
                m_Associations = r.OfType<ProfileAssociation>().ToArray();
        }

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public void WriteTo(IWriter writer)
        {
            if (m_Associations != null)
                writer.WriteListOfAbstractObjects("http://dev.jalmedor.eu/scada/hist-props", "assocs", "a", m_Associations);
        }
        #endregion

        ProfileAssociation[] m_Associations;
    }
}
