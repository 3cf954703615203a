/*
 * Downloads the alarm server's configuration and the domain server's users and groups, and later
 * reports whether any of them has changed. Download must run first: DownloadAS stores the
 * configuration and its metadata, and DownloadDS fills the user and group arrays. The Users,
 * Groups and ServerConfig setters keep the value they replace, so each download leaves the older
 * snapshot beside the new one. Changed compares the configuration's modification time with the
 * stored metadata, downloads users and groups again, and compares them with the snapshot they
 * replaced. Load hands out the latest snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Access.Server;
using RALROVO.AlarmServer.Messaging.Definition;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;
using RALROVO.AlarmServer.Shared.Configuration;
using RALROVO.Core.Persistence.Storage;
using RALROVO.AlarmServer.ServerAccess;
using RALROVO.JalmeDor.Domain.Client;

namespace RALROVO.AlarmServer.Messaging.EngineV2.Loaders
{
    public class AsConfigLoader
    {
        #region Properties

        private readonly ServerIdentity DomainServer;
        protected readonly ClientDefinition ClientDefinition;
        protected readonly AlarmServerClient AlarmServerClient;

        private Metadata m_PrevMetadata;
        /// <summary>
        /// Each assignment moves the current array into m_UsersPrev, so Changed can compare the
        /// newest download with the one before it.
        /// </summary>
        protected UserInfo[] Users
        {
            get
            {
                return m_Users;
            }

            set
            {
                m_UsersPrev = m_Users;
                m_Users = value;
            }
        }
        private UserInfo[] m_UsersPrev;
        private UserInfo[] m_Users;
        
        protected GroupInfo[] Groups
        {
            get 
            {
                return m_Groups;
            }

            set
            {
                m_GroupsPrev = m_Groups; 
                m_Groups = value;
            }
        }
        private GroupInfo[] m_Groups;
        private GroupInfo[] m_GroupsPrev;
       
        protected ServerConfiguration ServerConfig
        {
            get 
            {
                return m_ServerConfig; 
            }

            set
            {
                m_ServerConfigPrev = m_ServerConfig;
                m_ServerConfig = value;
            }
        }
        private ServerConfiguration m_ServerConfig;
        private ServerConfiguration m_ServerConfigPrev;

        const string Id = "LOADER_AS";
        #endregion

        #region Constructor

        public AsConfigLoader(AlarmServerClient client, ServerIdentity domainServer, ClientDefinition def)
        {
            AlarmServerClient = client;
            DomainServer = domainServer;
            ClientDefinition = def;
        }

        #endregion

        #region Methods

        public virtual Boolean Download()
        {
            DownloadAS();

            try
            {
                DownloadDS();
            }
            catch (System.Exception)
            {
                // Assigning null through the setters also moves the current arrays into the
                // previous slots. The next Changed therefore sees null arrays or shifted snapshots
                // and reports a change.
                Groups = null;
                Users = null;
                throw;
            }

            return true;
        }

        protected virtual void DownloadDS()
        {
            using (var editorClient = new DomainServerEditorClient(DomainServer))
            {
                Groups = editorClient.GetAllGroups(true).ToArray<GroupInfo>();
                Users = editorClient.GetAllUsers().ToArray<UserInfo>();
            }
        }

        protected virtual void DownloadAS()
        {
            ServerConfig = AlarmServerClient.DownloadConfiguration();
            // This metadata is the baseline Changed measures against. Changed never updates it, so
            // once the configuration is modified, every Changed call returns true until Download
            // runs again.
            m_PrevMetadata = AlarmServerClient.GetMetadataOfPersistentData(ServerConfiguration.AlarmServerConfigurationDataId);
        }

        public virtual Boolean Changed()
        {
            Boolean changed = false;


            Metadata currentMetadata = AlarmServerClient.GetMetadataOfPersistentData(ServerConfiguration.AlarmServerConfigurationDataId);

            // Changed requires an earlier Download, because m_PrevMetadata is set only by
            // DownloadAS.
            changed = currentMetadata.ServerPart.Modified > m_PrevMetadata.ServerPart.Modified;

            try
            {
                DownloadDS();
            }
            catch (System.Exception)
            {
                Groups = null;
                Users = null;
                throw;
            }

            // If the previous arrays are null or differ in length, the contents are not compared.
            if ((m_GroupsPrev == null) ||
                (m_UsersPrev == null) ||
                (m_GroupsPrev.Length != m_Groups.Length) ||
                (m_UsersPrev.Length != m_Users.Length)
            )
            {
                changed = true;
            }
            else
            {
                // Entries are compared by index, so the same users in a different order count as a
                // change. For example, [A, B] against [B, A] fails at i = 0.
                for (int i = 0; (i < m_Users.Length) && !changed; ++i)
                {
                    if (!MyEqual(m_Users[i], m_UsersPrev[i]))
                    {
                        changed = true;
                        break;
                    }
                }
                for (int i = 0; (i < m_Groups.Length) && !changed; ++i)
                {
                    if (!MyEqual(m_Groups[i], m_GroupsPrev[i]))
                    {
                        changed = true;
                        break;
                    }
                }
            }

            return changed;
        }
        #endregion

        /// <summary>
        /// Compares only the listed contact fields and Id. Any other property of UserInfo is
        /// ignored.
        /// </summary>
        protected static bool MyEqual(UserInfo user1, UserInfo user2)
        {
            Boolean retval = true;
            retval &= ((user1.Email1 == user2.Email1) &&
                   (user1.Email2 == user2.Email2) &&
                   (user1.Id == user2.Id) &&
                   (user1.Name == user2.Name) &&
                   (user1.Skype == user2.Skype) &&
                   (user1.TelephoneNumber1 == user2.TelephoneNumber1) &&
                   (user1.TelephoneNumber2 == user2.TelephoneNumber2) &&
                   (user1.Twitter == user2.Twitter));

            return retval;
        }

        protected static bool MyEqual(GroupInfo group1, GroupInfo group2)
        {
            Boolean retval = true;

            retval &= (group1.Id == group2.Id);
            retval &= (group1.Name == group2.Name);
            // Checking the count first keeps the index loop within both member lists. As in
            // Changed, members are matched by position.
            retval &= (group1.Members.Count == group2.Members.Count);

            for (int i = 0; (i < group1.Members.Count) && retval; ++i)
            {
                retval &= MyEqual(group1.Members[i], group2.Members[i]);
            }
            return retval;
        }

        public virtual void Load(out ServerConfiguration sc, out List<UserInfo> users, out List<GroupInfo> groups)
        {
            sc = ServerConfig;
            // ToList copies the arrays into new lists. If a failed download left Users or Groups
            // null, these calls throw ArgumentNullException.
            users = Users.ToList<UserInfo>();
            groups = Groups.ToList<GroupInfo>();
        }
    }
}
