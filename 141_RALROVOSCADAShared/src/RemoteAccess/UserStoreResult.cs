/*
 * Carries a sequence of user-store key/value pairs and serializes it as a list named kvps with kvp
 * elements, in the namespace held by UserStoreXmlNamespace. The serialization type id comes from
 * the SerializationGuid attribute. Reading keeps the current pairs when the reader returns no
 * list. Writing emits nothing when there are no pairs, as in a default instance.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Shared.RemoteAccess;

[SerializationGuid("76EDDD0C-FF4D-4861-9E55-23D3BA8624CF")]
public struct UserStoreResult : IRalrovoSerializable
{
    public const string UserStoreXmlNamespace = "http://dev.jalmedor.eu/scada/user-store";

    private IEnumerable<UserStoreKvp> m_Kvps;

    public IEnumerable<UserStoreKvp> Kvps => m_Kvps;

    public UserStoreResult(IEnumerable<UserStoreKvp> kvps)
    {
        m_Kvps = kvps;
    }

    public string DefaultName => "userStoreResult";

    public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

    public void ReadFrom(IReader reader)
    {
        IList<UserStoreKvp> kvpList = reader.ReadListOfObjects<UserStoreKvp>("http://dev.jalmedor.eu/scada/user-store", "kvps", "kvp");
        if (kvpList != null)
            m_Kvps = kvpList;
    }

    public void WriteTo(IWriter writer)
    {
        if (m_Kvps == null)
            return;
        writer.WriteListOfObjects("http://dev.jalmedor.eu/scada/user-store", "kvps", "kvp", m_Kvps);
    }
}
