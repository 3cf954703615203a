/*
 * A serializable struct that carries a sequence of UserStoreKvp items, written and read as a
 * "kvps" list of "kvp" elements in the user-store namespace. Its TypeId is read from the
 * SerializationGuidAttribute on the type.
 */
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [SerializationGuidAttribute("76EDDD0C-FF4D-4861-9E55-23D3BA8624CF")]
    public struct UserStoreResult : IRalrovoSerializable
    {
        public const string UserStoreXmlNamespace = "http://dev.jalmedor.eu/scada/user-store";
        private IEnumerable<UserStoreKvp> m_Kvps;

        public IEnumerable<UserStoreKvp> Kvps
        {
            get { return m_Kvps; }
        }

        public UserStoreResult(IEnumerable<UserStoreKvp> kvps)
        {
            m_Kvps = kvps;
        }
        
        public string DefaultName
        {
            get { return "userStoreResult"; }
        }

        public System.Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            IList<UserStoreKvp> kvps = reader.ReadListOfObjects<UserStoreKvp>(UserStoreResult.UserStoreXmlNamespace, "kvps", "kvp");
            // When the reader gives back no list, the current sequence is kept. For a default
            // struct that sequence is null.
            if (kvps != null)
                m_Kvps = kvps;
        }

        public void WriteTo(IWriter writer)
        {
            // A null sequence writes no list element at all.
            if (m_Kvps != null)
                writer.WriteListOfObjects(UserStoreXmlNamespace, "kvps", "kvp", m_Kvps);
        }
    }
}
