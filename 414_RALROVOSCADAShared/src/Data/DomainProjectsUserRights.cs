using RALROVO.SCADA.Backend;
using RALROVO.SCADA.Shared.Kernel.Rights.AppPermissions;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Class for handling C# dynamic
    /// </summary>
    public class DomainProjectsUserRights
    {
        /// <summary>
        /// Property for storage userinfo
        /// </summary>
        public UserForRightTable User { get; set; }
        /// <summary>
        /// Property for storage project info
        /// </summary>
        public ProjectForRightTable Project { get; set; }      
        /// <summary>
        /// Property for storage project permissions
        /// </summary>
        public List<String> Permissions { get; set; }

        /// <summary>
        /// Gives "project name - login". Throws if Project or User is null.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0} - {1}", Project.Name, User.Login);
        }
    }

    public class ProjectForRightTable
    {
        /// <summary>
        /// Property for the p_name
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Property for the p_project_global_id
        /// </summary>
        public Guid Guid { get; set; }
    }

    /// <summary>
    /// Class for handling C# dynamic
    /// </summary>
    public class UserForRightTable
    {
        /// <summary>
        /// Property for the login
        /// </summary>
        public string Login { get; set; }
        /// <summary>
        /// Property for the user_global_id
        /// </summary>
        public Guid Guid { get; set; }
        /// <summary>
        /// Property for the domain name
        /// </summary>
        public string DomainName { get; set; }
        /// <summary>
        /// Property for the domain_owner_global_id
        /// </summary>
        public Guid DomainGuid { get; set; }
    }


    /// <summary>
    /// Wraps a Project and adds a domain Guid fixed at construction. Name, id, domain and data
    /// points are read from the project on each access.
    /// </summary>
    public class ProjectAgent : RALROVO.Core.Access.Authentication.IExternalPermissionElement
    {
        private readonly Guid m_DomainGuid;
        private readonly Project m_Project;

        public Guid DomainGuid
        {
            get
            {
                return m_DomainGuid;
            }
        }

        public string DomainName
        {
            get
            {
                return m_Project.Domain;
            }
        }

        public Guid Id
        {
            get
            {
                return m_Project.Id;
            }
        }

        public String Name
        {
            get
            {
                return m_Project.Name;
            }
        }

        public DataPointsCollection DataPointsCol
        {
            get
            {
                return m_Project.DataPointsCollection;
            }
        }

        public ProjectAgent(Guid domainGuid, Project project)
        {
            m_DomainGuid = domainGuid;
            m_Project = project;
        }

        /// <summary>
        /// The argument is not used; the domain always comes from the project.
        /// </summary>
        public String GetDomain(Func<Guid, String> getDomainByRootId)
        {
            return m_Project.Domain;
        }

        /// <summary>
        /// Linear search by id. A null or empty list gives false.
        /// </summary>
        public static bool HasDatapoint(List<DataPoint> items, Guid dpId)
        {
            if (items?.Count > 0)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i].Id == dpId)
                        return true;
                }
            }
            return false;
        }

        public override string ToString()
        {
            // Unlike the other members, a null project gives null here instead of throwing.
            return m_Project?.Name;
        }
    }
}
