using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Security.Authentication;
using System.Security;
using RALROVO.Core.Access.Server;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;
using RALROVO.JalmeDor.Domain.Shared;
using System.Threading.Tasks;

namespace RALROVO.JalmeDor.Domain.Client
{
    public class DomainServerEditorClient : IDisposable
    {
        ServerIdentity m_ServerIdentity;
        IDomainEditor m_DomainEditorChannel = null;

        public DomainServerEditorClient(ServerIdentity identity)
        {
            m_ServerIdentity = identity;

            // initialize chanel
            System.ServiceModel.Channels.Binding binding = null;

            if (m_ServerIdentity.Uri != null)
            {
                if (m_ServerIdentity.Uri.StartsWith("http"))
                {
                    binding = new BasicHttpBinding(m_ServerIdentity.Uri.StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
                }

                if (m_ServerIdentity.Uri.StartsWith("net.tcp"))
                {
                    binding = new NetTcpBinding();
                    (binding as NetTcpBinding).MaxReceivedMessageSize = int.MaxValue;
                    (binding as NetTcpBinding).Security.Mode = SecurityMode.None;
                }
            }

            m_DomainEditorChannel = ChannelFactory<IDomainEditor>.CreateChannel(binding, new EndpointAddress(m_ServerIdentity.Uri));

            // login
            if (!m_DomainEditorChannel.Login(m_ServerIdentity.Name, m_ServerIdentity.Password.Text))
            {
                throw new InvalidCredentialException();
            }
        }

        ~DomainServerEditorClient()
        {
            Close();
        }

        public void Close()
        {
            ((IDisposable)this).Dispose();
        }

        public IList<UserInfo> GetAllUsers()
        {
            try
            {
                return m_DomainEditorChannel.GetAllUsers();
            }
            catch (FaultException<UnauthorizedAccessException> ex)
            {
                throw ex.Detail;
            }
        }

        public IList<GroupInfo> GetAllGroups(bool includeMembers)
        {
            try
            {
                return m_DomainEditorChannel.GetAllGroups(includeMembers);
            }
            catch (FaultException<UnauthorizedAccessException> ex)
            {
                throw ex.Detail;
            }
        }

        public bool AddUser(UserInfo user)
        {
            try
            {
                return m_DomainEditorChannel.AddUser(user);
            }
            catch (FaultException<UnauthorizedAccessException> ex)
            {
                throw ex.Detail;
            }
        }

        public bool DeleteUser(string userName)
        {
            try
            {
                return m_DomainEditorChannel.DeleteUser(userName);
            }
            catch (FaultException<UnauthorizedAccessException> ex)
            {
                throw ex.Detail;
            }
        }

        public bool UpdateUser(UserInfo user)
        {
            try
            {
                return m_DomainEditorChannel.UpdateUser(user);
            }
            catch (FaultException<UnauthorizedAccessException> ex)
            {
                throw ex.Detail;
            }
        }

        public bool AddGroup(GroupInfo group)
        {
            try
            {
                return m_DomainEditorChannel.AddGroup(group);
            }
            catch (FaultException<UnauthorizedAccessException> ex)
            {
                throw ex.Detail;
            }
        }

        public bool DeleteGroup(string groupName)
        {
            try
            {
                return m_DomainEditorChannel.DeleteGroup(groupName);
            }
            catch (FaultException<UnauthorizedAccessException> ex)
            {
                throw ex.Detail;
            }
        }

        public bool UpdateGroup(GroupInfo group)
        {
            try
            {
                return m_DomainEditorChannel.UpdateGroup(group);
            }
            catch (FaultException<UnauthorizedAccessException> ex)
            {
                throw ex.Detail;
            }
        }

        #region IDisposable Members

        void IDisposable.Dispose()
        {
            GC.SuppressFinalize(this);

            try
            {
                m_DomainEditorChannel.Logout();
                ((System.ServiceModel.ICommunicationObject)m_DomainEditorChannel).Close();
            }
            catch { }

        }

        #endregion
    }
    /// <summary>
    /// Client-proxy for accessing user management at domain-server.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class DomainEditorClient : System.ServiceModel.ClientBase<IDomainEditor>, IDomainEditor
    {

        public DomainEditorClient()
        {
        }

        public DomainEditorClient(string endpointConfigurationName) :
                base(endpointConfigurationName)
        {
        }

        public DomainEditorClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public DomainEditorClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public DomainEditorClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public bool Login(string user, string password)
        {
            return base.Channel.Login(user, password);
        }

        public Task<bool> LoginAsync(string user, string password)
        {
            return base.Channel.LoginAsync(user, password);
        }

        public void Logout()
        {
            base.Channel.Logout();
        }

        public Task LogoutAsync()
        {
            return base.Channel.LogoutAsync();
        }

        public UserInfo[] GetAllUsers()
        {
            return base.Channel.GetAllUsers();
        }

        public Task<UserInfo[]> GetAllUsersAsync()
        {
            return base.Channel.GetAllUsersAsync();
        }

        public GroupInfo[] GetAllGroups(bool includeMembers)
        {
            return base.Channel.GetAllGroups(includeMembers);
        }

        public Task<GroupInfo[]> GetAllGroupsAsync(bool includeMembers)
        {
            return base.Channel.GetAllGroupsAsync(includeMembers);
        }

        public bool AddUser(UserInfo user)
        {
            return base.Channel.AddUser(user);
        }

        public Task<bool> AddUserAsync(UserInfo user)
        {
            return base.Channel.AddUserAsync(user);
        }

        public bool DeleteUser(string userName)
        {
            return base.Channel.DeleteUser(userName);
        }

        public Task<bool> DeleteUserAsync(string userName)
        {
            return base.Channel.DeleteUserAsync(userName);
        }

        public bool UpdateUser(UserInfo user)
        {
            return base.Channel.UpdateUser(user);
        }

        public Task<bool> UpdateUserAsync(UserInfo user)
        {
            return base.Channel.UpdateUserAsync(user);
        }

        public bool AddGroup(GroupInfo group)
        {
            return base.Channel.AddGroup(group);
        }

        public Task<bool> AddGroupAsync(GroupInfo group)
        {
            return base.Channel.AddGroupAsync(group);
        }

        public bool DeleteGroup(string groupName)
        {
            return base.Channel.DeleteGroup(groupName);
        }

        public Task<bool> DeleteGroupAsync(string groupName)
        {
            return base.Channel.DeleteGroupAsync(groupName);
        }

        public bool UpdateGroup(GroupInfo group)
        {
            return base.Channel.UpdateGroup(group);
        }

        public Task<bool> UpdateGroupAsync(GroupInfo group)
        {
            return base.Channel.UpdateGroupAsync(group);
        }
    }
}
