/*
 * Declares the WCF REST contract of the administration endpoint. It has one GET that returns the
 * admin web files as a raw stream, and POST operations that each read a bare JSON body into their
 * own input message type. Every reply is a Stream, so WCF does not serialize the response body and
 * its format is whatever the implementation writes. Two of the read operations return
 * Task<Stream>, so WCF runs them through the task-based asynchronous pattern.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using RALROVO.Db.Server.Engine.Administration.Messages;

namespace RALROVO.Db.Server.Engine.Administration
{
    /// <summary>
    /// The administration web API (AdministrationApiAccess): GET /admin serves the admin web files,
    /// every other operation takes a JSON message with the admin credentials by POST under /admin/json/.
    /// </summary>
    [ServiceContract(Namespace = "http://dev.vendor.example/esgdb")]
    public interface IAdministrationApi
    {
        /// <summary>
        /// This is the only GET and the only operation without an input message, so it carries no
        /// credentials in a body.
        /// </summary>
        [OperationContract, WebGet(UriTemplate = "/admin")]
        Stream GetAdmin();
        /// <summary>
        /// With BodyStyle Bare, the posted JSON object is the message itself, not an object wrapped
        /// under the parameter name. RequestFormat Json applies only to this request body.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/checkCredentials", RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Stream CheckCredentials(CheckCredentialsInputMessage msg);
        /// <summary>
        /// Each UriTemplate is a fixed path with no variables, so nothing is taken from the URL.
        /// Every argument, credentials included, travels inside the JSON body.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/getAllUsers", RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Stream GetAllUsers(GetAllUsersInputMessage msg);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/updateUser", RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Stream UpdateUser(UpdateUserInputMessage msg);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/addUser", RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Stream AddUser(AddUserInputMessage msg);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/getAllMonitoringData", RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Stream GetAllMonitoringData(GetAllMonitoringDataInputMessage msg);
        /// <summary>
        /// Returning a Task lets WCF complete the request when the task finishes, instead of
        /// holding the request thread while the data is gathered.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/getData", RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Task<Stream> GetData(GetDataInputMessage msg);
        /// <summary>
        /// The second asynchronous read. All other POST operations produce their stream
        /// synchronously.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/getParticularData", RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Task<Stream> GetParticularData(GetParticularDataInputMessage msg);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/deleteData", RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Stream DeleteData(DeleteDataInputMessage msg);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/getAllVariables", RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Stream GetAllVariables(GetAllVariablesInputMessage msg);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/updateVariable", RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Stream UpdateVariable(UpdateVariableInputMessage msg);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/deleteVariable", RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Stream DeleteVariable(DeleteVariableInputMessage msg);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/getAllPermissions", RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Stream GetAllPermissions(GetAllPermissionsInputMessage msg);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/addPermission", RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Stream AddPermission(AddPermissionInputMessage msg);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/updatePermission", RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Stream UpdatePermission(UpdatePermissionInputMessage msg);
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/deletePermission", RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Stream DeletePermission(DeletePermissionInputMessage msg);
        /// <summary>
        /// The route name and the message type name differ here (PermFilesMergeInputMessage), so
        /// clients must use forcePermFilesMerge in the path.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/admin/json/forcePermFilesMerge", RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Stream ForcePermFilesMerge(PermFilesMergeInputMessage msg);
    }
}
