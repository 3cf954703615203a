using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;

namespace RALROVO.Core.Access.Authentication
{
    /// <summary>
    /// Identifikuje autorizovaný subjekt v systému (využívá se u serveru pro identifikaci klienta, ^
    /// ale i např. v ProListu pro identifikaci uživatele).
    /// </summary>
    public abstract class PrincipalBase : IPrincipal
    {
        private Identity m_Identity;
        private Guid m_Id;
        private List<string> m_GroupNames;
        private List<Guid> m_GroupIds;
        private DataHash m_PrincipalHash;

        /// <summary>
        /// Id principalu
        /// </summary>
        public Guid Id { get { return m_Id; } }

        public DataHash PrincipalHash { get { return m_PrincipalHash; } }

        public PrincipalBase(Identity identity, Guid id, IEnumerable<string> roles, IEnumerable<Guid> roleIds)
        {
            m_Identity = identity;
            m_Id = id;
            // Null role collections become empty lists, so IsInRole and the hash never hit a null
            // list.
            if (roles != null) m_GroupNames = new List<string>(roles); else m_GroupNames = new List<string>();
            if (roleIds != null) m_GroupIds = new List<Guid>(roleIds); else m_GroupIds = new List<Guid>();
            // Sorting both lists makes the hash below depend only on which groups are present, not
            // on the order the caller passed them in; the same applies to IsInRole, which only
            // tests membership.
            m_GroupNames.Sort(); // kvuli HashCodu, aby zalezel jen na obsahu, ne na poradi
            m_GroupIds.Sort(); // kvuli HashCodu, aby zalezel jen na obsahu, ne na poradi

            // The hash input is the id bytes, then each group name written length-prefixed, then
            // each group id's bytes, all in sorted order, so principals with equal id and equal
            // group sets get equal hashes.
            using (MemoryStream ms = new MemoryStream(100))
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                // nevadi, ze user i role jsou v tomtez serazenem poli .. nepotrebuji je oddelit
                bw.Write(m_Id.ToByteArray());
                for (int i = 0; i < m_GroupNames.Count; i++) bw.Write(m_GroupNames[i]);
                for (int i = 0; i < m_GroupIds.Count; i++) bw.Write(m_GroupIds[i].ToByteArray());
                bw.Flush();
                // DataHash reads the stream from its current position, so it is rewound after the
                // flush; without this the hash would see no data.
                ms.Position = 0;
                m_PrincipalHash = new DataHash(ms);
            }
        }

        #region IPrincipal Members

        /// <summary>
        /// Identita principalu
        /// </summary>
        public IIdentity Identity { get { return m_Identity; } }

        /// <summary>
        /// Zjisti zda je identita member of dane role dle role id
        /// </summary>
        /// <param name="roleId">Role identifikator</param>
        /// <returns>true = yes, false NO</returns>
        public bool IsInRole(Guid roleId)
        {
            return m_GroupIds.Contains(roleId);
        }

        /// <summary>
        /// Zjisti zda je identita member of dane role dle role name
        /// </summary>
        /// <param name="role">Role name</param>
        /// <returns>true = yes, false NO</returns>
        public bool IsInRole(string role)
        {
            // The name match is exact and case-sensitive, as List<string>.Contains uses the
            // default string equality.
            return m_GroupNames.Contains(role);
        }
        #endregion

        public override string ToString()
        {
            // Fails with a NullReferenceException if the principal was built with a null identity.
            return m_Identity.Name;
        }
    }

    /// <summary>
    /// Principal pro session-based přístup, tj. proti remotovatelnýmm interfacům (WebService) které mají vytvořenou session.
    /// </summary>
    public class SessionPrincipal : PrincipalBase
    {
        private string m_SessionId;

        /// <summary>
        /// Id session
        /// </summary>
        public string SessionId { get { return m_SessionId; } }
                
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="identity">Identita</param>
        /// <param name="id">Id principalu</param>
        /// <param name="roles">Name role identity</param>
        /// <param name="roleIds">ID role</param>
        public SessionPrincipal(Identity identity, Guid id, IEnumerable<string> roles, IEnumerable<Guid> roleIds)
            : this(null, identity, id, roles, roleIds)
        { }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="sessionId">Id session</param>
        /// <param name="identity">Identita</param>
        /// <param name="id">Id principalu</param>
        /// <param name="roles">Name role identity</param>
        /// <param name="roleIds">ID role</param>
        public SessionPrincipal(string sessionId, Identity identity, Guid id, IEnumerable<string> roles, IEnumerable<Guid> roleIds)
            : base(identity, id, roles, roleIds)
        {
            // Null when the constructor without a session id is used.
            m_SessionId = sessionId;
        }
    }

    /// <summary>
    /// Principal pro session-less přístup, tj. proti remotovatelnýmm interfacům (WebService) které nemají vytvořenou session.
    /// </summary>
    public class SessionLessPrincipal : PrincipalBase
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="identity">Identita</param>
        /// <param name="id">Id principalu</param>
        /// <param name="roles">Name role identity</param>
        /// <param name="roleIds">ID role</param>
        public SessionLessPrincipal(Identity identity, Guid id, IList<string> roles, IEnumerable<Guid> roleIds)
            : base(identity, id, roles, roleIds) { }
    }
}
