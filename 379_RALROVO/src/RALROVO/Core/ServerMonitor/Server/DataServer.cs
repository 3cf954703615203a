/*
 * Hosts the DataRetrievalAccess service for a data provider. Start wraps the single service
 * instance in a ServiceHost and opens it. Stop closes the host, waits on the request counter, and
 * clears the host field so that Start can be called again.
 */
using System.ServiceModel;

using RALROVO.Core.ServerMonitor.Shared;
using RALROVO.Core.Multithreading;

namespace RALROVO.Core.ServerMonitor.Server
{
    public class DataServer
    {
      private IMonitoredDataProvider m_DataProvider;
      private DataRetrievalAccess m_DataAccess;
      private ServiceHost m_Host;

      private RALROVO.Core.Multithreading.ServerRequestCounter m_PendingRequestCounter;

      public DataServer(IMonitoredDataProvider dataProvider, string serverMonitoringUserName, string serverMonitoringPassword)
      {
        this.m_DataProvider = dataProvider;
        this.m_Host = null;
        this.m_DataAccess = new DataRetrievalAccess(this.m_DataProvider, serverMonitoringUserName, serverMonitoringPassword);
        this.m_PendingRequestCounter = new RALROVO.Core.Multithreading.ServerRequestCounter();
      }

      public void Start()
      {
        // Passing an instance rather than a type makes the host use this one object for every
        // call, which matches the single-instance behavior declared on DataRetrievalAccess.
        this.m_Host=new ServiceHost(this.m_DataAccess);
        this.m_Host.Open();
      }

      public void Stop()
      {
        // Calling Stop without a prior Start, or calling it twice, does nothing.
        if (this.m_Host != null)
        {
          this.m_Host.Close();    // complete client requests
          this.m_PendingRequestCounter.Wait();

          this.m_Host = null;
        }
      }

    }
}
