/*
 * Declares the WCF contract for editing users and groups inside a required session. Login is
 * marked as initiating, and Logout is marked as terminating, so WCF closes the session after
 * Logout and later calls cannot use it. Each listing and editing operation declares
 * UnauthorizedAccessException as a fault it may send back to the client.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;

namespace RALROVO.JalmeDor.Domain.Shared
{
  [ServiceContract (Namespace = "http://dev.jalmedor.example/domain-editor",
                    SessionMode = SessionMode.Required)]
  public interface IDomainEditor
  {
    [OperationContract (IsInitiating=true)]
    bool Login (string user, string password);

    [OperationContract (IsTerminating=true)]
    void Logout ();

    /// <summary>
    /// The FaultContract lets this fault reach the client as a typed fault rather than a generic
    /// one.
    /// </summary>
    [OperationContract]
    [FaultContract (typeof (UnauthorizedAccessException))]
    IList<UserInfo> GetAllUsers ();

    [OperationContract]
    [FaultContract (typeof (UnauthorizedAccessException))]
    IList<GroupInfo> GetAllGroups (bool includeMembers);

    [OperationContract]
    [FaultContract (typeof (UnauthorizedAccessException))]
    bool AddUser (UserInfo user);

    [OperationContract]
    [FaultContract (typeof (UnauthorizedAccessException))]
    bool DeleteUser (string userName);

    [OperationContract]
    [FaultContract(typeof (UnauthorizedAccessException))]
    bool UpdateUser (UserInfo user);

    [OperationContract]
    [FaultContract (typeof (UnauthorizedAccessException))]
    bool AddGroup (GroupInfo group);

    [OperationContract]
    [FaultContract (typeof (UnauthorizedAccessException))]
    bool DeleteGroup (string groupName);

    [OperationContract]
    [FaultContract (typeof (UnauthorizedAccessException))]
    bool UpdateGroup (GroupInfo group);
  }
}
