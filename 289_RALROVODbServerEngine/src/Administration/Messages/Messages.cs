/*
 * Defines the data contracts of the administration service. Every request inherits the admin
 * credentials from InputMessage, and every response inherits an Error from OutputMessage. The
 * response helpers create an output message, let the operation fill it, then stamp Error through
 * the three internal setters. Their codes use a "number;name" form. Output types that return
 * collections create their lists in the constructor, so fill methods receive them ready to use.
 */
using RALROVO.Db.Server.Shared;
using RALROVO.Core.ServerMonitor.Shared;
using RALROVO.Db.Server.Engine.Administration.Permissions;
using RALROVO.Db.Server.Engine.Administration.Users;
using RALROVO.Db.Server.Engine.Administration.Variables;
using RALROVO.Service.Shared.RemoteAccess;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALROVO.Db.Server.Engine.Administration.Messages
{
    /// <summary>
    /// The service compares this user and password with the configured admin account before doing
    /// any work.
    /// </summary>
    [DataContract]
    public class InputMessage
    {
        [DataMember]
        public AdminCredentials Credentials;
    }

    [DataContract]
    public class CheckCredentialsInputMessage: InputMessage
    { }

    [DataContract]
    public class GetAllUsersInputMessage: InputMessage
    { }

    [DataContract]
    public class UpdateUserInputMessage: InputMessage
    {
        [DataMember]
        public UserInfo User;
    }

    [DataContract]
    public class AddUserInputMessage: InputMessage
    {
        [DataMember]
        public UserInfo User;
    }

    [DataContract]
    public class GetAllMonitoringDataInputMessage : InputMessage
    { }

    /// <summary>
    /// The service does not read these fields itself; the whole message is handed to
    /// FillAllVariables.
    /// </summary>
    [DataContract]
    public class GetAllVariablesInputMessage : InputMessage
    {
        [DataMember]
        public String UserId;
        [DataMember]
        public Int32  Offset;
        [DataMember]
        public Int32  Count;
        [DataMember]
        public String FilterText;
        [DataMember]
        public String OrderColumn;
        [DataMember]
        public Boolean DescendingOrder;
    }

    /// <summary>
    /// Passed as a whole to FillAllPermissions, like the variables request.
    /// </summary>
    [DataContract]
    public class GetAllPermissionsInputMessage: InputMessage
    {
        [DataMember]
        public String UserId;
        [DataMember]
        public Int32  Offset;
        [DataMember]
        public Int32  Count;
        [DataMember]
        public String FilterText;
        [DataMember]
        public String OrderColumn;
        [DataMember]
        public Boolean DescendingOrder;
    }

    [DataContract]
    public class AddPermissionInputMessage : InputMessage
    {
        [DataMember]
        public PermissionInfo Permission;
    }

    [DataContract]
    public class UpdatePermissionInputMessage : InputMessage
    {
        [DataMember]
        public PermissionInfo Permission;
    }
    
    [DataContract]
    public class DeletePermissionInputMessage : InputMessage
    {
        [DataMember]
        public PermissionInfo Permission;
    }

    /// <summary>
    /// GetData uses only Variable.Id and passes From, To, Offset and Count unchanged to the data
    /// query.
    /// </summary>
    [DataContract]
    public class GetDataInputMessage: InputMessage
    {
        [DataMember]    
        public VariableInfo Variable;
        [DataMember]
        public DateTime     From;
        [DataMember]
        public DateTime     To;
        [DataMember]
        public Int32        Offset;
        [DataMember]
        public Int32        Count;
    }

    [DataContract]
    public class GetParticularDataInputMessage : InputMessage
    {
        [DataMember]
        public VariableInfo                     Variable;
        [DataMember]    
        public ParticularDataSpecification      DataSpecification;
    }
    
    /// <summary>
    /// DeleteData passes Variable.Id and the From and To bounds to the server implementation.
    /// </summary>
    [DataContract]
    public class DeleteDataInputMessage: InputMessage
    {
        [DataMember]    
        public VariableInfo Variable;
        [DataMember]
        public DateTime     From;
        [DataMember]
        public DateTime     To;
    }

    [DataContract]
    public class UpdateVariableInputMessage : InputMessage
    {
        [DataMember]
        public VariableInfo Variable;
    }

    [DataContract]
    public class DeleteVariableInputMessage : InputMessage
    {
        [DataMember]
        public VariableInfo Variable;
    }

    /// <summary>
    /// PermFiles is forwarded as is to ForcePermFilesMerge.
    /// </summary>
    [DataContract]
    public class PermFilesMergeInputMessage: InputMessage
    {
        [DataMember]
        public String[] PermFiles;
    }
    
    /// <summary>
    /// Error is written only through the setters below. The "0;" prefix of a success code has the
    /// same form as the return codes GetData and GetParticularData check.
    /// </summary>
    [DataContract]
    public class OutputMessage
    {
        [DataMember]
        public ResponseError    Error;

        /// <summary>
        /// Set by the response helpers when ValidCredentials fails.
        /// </summary>
        internal void SetResultInvalidCredentials()
        {
            Error.Code    = "100;InvalidCredentials";
            Error.Message = "Bad credentials.";
        }

        /// <summary>
        /// Set after a creator returns normally, replacing anything written before.
        /// </summary>
        internal void SetResultOk()
        {
            Error.Code    = "0;OK";
            Error.Message = "Success.";
        }

        /// <summary>
        /// Only the exception's Message goes to the client; its type and stack trace are not
        /// serialized.
        /// </summary>
        internal void SetResultException(Exception exc)
        {
            Error.Code    = "1000;UnhandledException";
            Error.Message = exc.Message;
        }
    }

    [DataContract]
    public class CheckCredentialsOutputMessage: OutputMessage
    { }

    [DataContract]
    public class GetAllUsersOutputMessage: OutputMessage
    {
        [DataMember]
        public List<UserInfo> Users;
        /// <summary>
        /// Runs for instances the helpers create with new TO(), so Users is non-null when
        /// FillAllUsers receives it.
        /// </summary>
        public GetAllUsersOutputMessage()
        {
            Users = new List<UserInfo>();
        }
    }

    [DataContract]
    public class UpdateUserOutputMessage: OutputMessage
    { }
    
    [DataContract]
    public class AddUserOutputMessage: OutputMessage
    { }

    /// <summary>
    /// Has no constructor, so MonitoringData starts as null.
    /// </summary>
    [DataContract]
    public class GetAllMonitoringDataOutputMessage: OutputMessage
    {
        [DataMember]
        public List<MonitoredValue> MonitoringData;
    }

    [DataContract]
    public class GetAllVariablesOutputMessage: OutputMessage
    {
        [DataMember]
        public Int32                NextOffset;
        [DataMember]
        public Int32                TotalCount;
        [DataMember]
        public List<VariableInfo>   Variables;
        /// <summary>
        /// Creates the list the same way as GetAllUsersOutputMessage. NextOffset and TotalCount
        /// stay 0 unless the fill method sets them.
        /// </summary>
        public GetAllVariablesOutputMessage()
        {
            Variables = new List<VariableInfo>();
        }
    }

    [DataContract]
    public class GetAllPermissionsOutputMessage: OutputMessage
    {
        [DataMember]
        public Int32                     NextOffset;
        [DataMember]
        public Int32                     TotalCount;
        [DataMember]
        public List<PermissionInfo>      Permissions;
        /// <summary>
        /// Same ready-made list for the permissions fill method.
        /// </summary>
        public GetAllPermissionsOutputMessage()
        {
            Permissions = new List<PermissionInfo>();
        }
    }

    [DataContract]
    public class AddPermissionOutputMessage : OutputMessage
    { }

    [DataContract]
    public class UpdatePermissionOutputMessage : OutputMessage
    { }

    [DataContract]
    public class DeletePermissionOutputMessage : OutputMessage
    { }

    [DataContract]
    public class GetDataOutputMessage : OutputMessage
    {
        [DataMember]
        public MultipleValueRecord  Values;
        /// <summary>
        /// -1 when GetData cannot retrieve the data; otherwise the NextValueOffset of the query
        /// result.
        /// </summary>
        [DataMember]
        public Int32                NextValOfs;
    }

    [DataContract]
    public class GetParticularDataOutputMessage : OutputMessage
    {
        [DataMember]
        public MultipleValueRecord  Values;
    }

    [DataContract]
    public class DeleteDataOutputMessage: OutputMessage
    { }

    [DataContract]
    public class DeleteVariableOutputMessage: OutputMessage
    { }
    
    [DataContract]
    public class UpdateVariableOutputMessage: OutputMessage
    { }
    
    [DataContract]
    public class PermFilesMergeOutputMessage : OutputMessage
    { }
}
