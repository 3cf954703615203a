/*
 * Serves monitoring data from an IMonitoredDataProvider to remote callers once the given user name
 * and password equal the ones passed to the constructor. The web variant writes JSONP into a
 * response stream prepared by WebServerUtilities: the callback name and an opening parenthesis,
 * then the ServerInfo as JSON, then a closing parenthesis. The other variant returns the
 * ServerInfo itself. The service behavior declares a single instance that may handle calls
 * concurrently.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization.Json;

using RALROVO.Core.ServerMonitor.Shared;
using System.IO;

namespace RALROVO.Core.ServerMonitor.Server
{
  [ServiceBehavior(Namespace = "http://dev.example/server-monitor",
    ConcurrencyMode = ConcurrencyMode.Multiple, InstanceContextMode = InstanceContextMode.Single,
    UseSynchronizationContext = false, IncludeExceptionDetailInFaults = true)]

  public class DataRetrievalAccess : IWebDataRetrieval, IDataRetrieval
  {
    private IMonitoredDataProvider m_DataProvider;

    private string m_ServerMonitoringUserName;
    private string m_ServerMonitoringPassword;

    public DataRetrievalAccess(IMonitoredDataProvider dataProvider, string serverMonitoringUserName, string serverMonitoringPassword)
    {
      this.m_DataProvider = dataProvider;

      this.m_ServerMonitoringUserName = serverMonitoringUserName;
      this.m_ServerMonitoringPassword = serverMonitoringPassword;
    }

    #region IWebDataRetrieval Members

    /// <summary>
    /// Uses ASCII encoding, which replaces each non-ASCII character of the text with a question
    /// mark.
    /// </summary>
    private void WriteStringToStream(Stream stream, string text)
    {
      byte[] callbackFunctionNameArr = System.Text.Encoding.ASCII.GetBytes(text);

      stream.Write(callbackFunctionNameArr, 0, callbackFunctionNameArr.Length);
    }


    public Stream GetAllData(string user, string password, string callback)
    {
      if ((user == this.m_ServerMonitoringUserName) && (this.m_ServerMonitoringPassword == password))
      {
        RALROVO.Core.RemoteAccess.WebServerUtilities.SetWebResponseMime("application/json");

        Stream responseStream = RALROVO.Core.RemoteAccess.WebServerUtilities.CreateWebRequestResultStream();

        // The callback name goes in exactly as given, so the response body becomes callback(json).
        WriteStringToStream(responseStream, callback + "(");

        DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(ServerInfo));

        serializer.WriteObject(responseStream, this.m_DataProvider.GetInfo());

        WriteStringToStream(responseStream, ")");

        return RALROVO.Core.RemoteAccess.WebServerUtilities.FinishWebRequestResultStream(responseStream);
      }

      // Wrong credentials return null instead of raising an error.
      return null;
    }

    #endregion

    #region IDataRetrieval Members

    public ServerInfo GetAllData(string user, string password)
    {
      if ((user == this.m_ServerMonitoringUserName) && (this.m_ServerMonitoringPassword == password))
      {
        return this.m_DataProvider.GetInfo();
      }

      // default(ServerInfo) has both ServerId and MonitoredValues null.
      return default(ServerInfo);
    }

    #endregion
  }
}
