/*
 * Two session-less monitoring contracts, each returning all server data for a user and password.
 * The SOAP one returns a ServerInfo. The web one is bound to an HTTP GET URI template, takes an
 * extra callback query parameter and returns a raw Stream.
 */
using System;
using System.ServiceModel;
using System.IO;

namespace RALROVO.Core.ServerMonitor.Shared
{
    [ServiceContract(Namespace="http://dev.vendor.example/server-monitor/soap", SessionMode = SessionMode.NotAllowed)]
    public interface IDataRetrieval
    {
        [OperationContract]
        ServerInfo GetAllData(string user, string password);
    }

    [ServiceContract(Namespace = "http://dev.vendor.example/server-monitor/web", SessionMode = SessionMode.NotAllowed)]
    public interface IWebDataRetrieval
    {
        [OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "GET", UriTemplate = "/server-monitor/get-all-data?User={user}&Password={password}&callback={callback}")]
        Stream GetAllData(string user, string password, string callback);
    }
}
