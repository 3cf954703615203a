/*
 * Declares the session-based service for editing the domain's users and groups. Unlike IDomain,
 * calls carry no credentials; SessionMode.Required binds them to one session, which Login may open
 * and Logout terminates. Query and edit calls declare UnauthorizedAccessException as a fault, and
 * add, update and delete calls report their outcome as a bool.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml.Serialization;

using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;

namespace RALROVO.JalmeDor.Domain.Shared
{
    #region IDomainEditor

    /// <summary>Defines a WCF service interface for editing the users and groups of the domain server</summary>
    [ServiceContract(Namespace = "http://services.example/domain-editor", SessionMode = SessionMode.Required)]
    public interface IDomainEditor
    {
        /// <summary>
        /// IsInitiating is true, so this call may start a new session.
        /// </summary>
        [OperationContract(IsInitiating = true)]
        bool Login(string user, string password);

        /// <summary>
        /// IsTerminating ends the session once this call completes, so later calls need a new
        /// session and channel.
        /// </summary>
        [OperationContract(IsTerminating = true)]
        void Logout();

        #region Users and groups: CRUD

        [OperationContract]
        [FaultContract(typeof(UnauthorizedAccessException))]
        IList<UserInfo> GetAllUsers();

        [OperationContract]
        [FaultContract(typeof(UnauthorizedAccessException))]
        IList<GroupInfo> GetAllGroups(bool includeMembers);

        [OperationContract]
        [FaultContract(typeof(UnauthorizedAccessException))]
        bool AddUser(UserInfo user);
        
        /// <summary>
        /// Deletion takes only a name, while AddUser and UpdateUser take the whole record.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(UnauthorizedAccessException))]
        bool DeleteUser(string userName);
        
        [OperationContract]
        [FaultContract(typeof(UnauthorizedAccessException))]
        bool UpdateUser(UserInfo user);
        
        [OperationContract]
        [FaultContract(typeof(UnauthorizedAccessException))]
        bool AddGroup(GroupInfo group);
        
        [OperationContract]
        [FaultContract(typeof(UnauthorizedAccessException))]
        bool DeleteGroup(string groupName);
        
        [OperationContract]
        [FaultContract(typeof(UnauthorizedAccessException))]
        bool UpdateGroup(GroupInfo group);

        #endregion
    }

    #endregion
}
