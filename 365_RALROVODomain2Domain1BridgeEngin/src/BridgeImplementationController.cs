/*
 * Starts and stops two WCF service hosts, one for DomainAccess and one for DomainAccessEditor.
 * Stop needs Start to have run first: it flushes the shared bridge trace source and then closes
 * both hosts that Start created.
 */
using System.ServiceModel;

namespace RALROVO.Domain2.Domain1Bridge.Engine
{
	public class BridgeImplementationController
	{
		ServiceHost m_BridgeAccessHost;
		ServiceHost m_BridgeAccessHostEditor;

		public void Start()
		{
			m_BridgeAccessHost = new ServiceHost(typeof(DomainAccess));
			m_BridgeAccessHostEditor = new ServiceHost(typeof(DomainAccessEditor));
			m_BridgeAccessHost.Open();
			m_BridgeAccessHostEditor.Open();
		}

		public void Stop()
		{
			BridgeTraceSource.Engine.Flush();
			m_BridgeAccessHost.Close();
			m_BridgeAccessHostEditor.Close();
		}
	}
}
