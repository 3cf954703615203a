/*
 * Wrapper that serializes a list of User objects as a usersList element whose items are named
 * user. ReadFrom replaces the list with the one returned by the reader, and WriteTo writes it back
 * under the same names.
 */
namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
    using RALROVO.Core.Persistence.Serialization;
    using System;
    using System.Collections.Generic;

    [SerializationGuid("C76F68F3-B469-4B95-9FF3-C7F4ABBB0EF0")]

    public class Users : IRalrovoSerializable
    {

        private List<User> m_UsersList;
        
        public List<User> UsersList
        {
            get
            {
                return m_UsersList;
            }
        }

        /// <summary>
        /// The list stays null until ReadFrom assigns it.
        /// </summary>
        public Users()
        {
        }


        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "users"; }
        }

        public void ReadFrom(IReader reader)
        {
            // The result is cast to List<User>, so the reader must return that concrete type; null
            // is passed as the fallback.
            m_UsersList = (List<User>)reader.ReadListOfObjects<User>(
                                RwGlobal.RwGlobalXmlNamespace, "usersList", "user", null);
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteListOfObjects<User>
                (RwGlobal.RwGlobalXmlNamespace, "usersList", "user", m_UsersList);
        }

        #endregion
    }
}
