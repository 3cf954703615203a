/*
 * Non-generic base for server clients. It keeps a base URI, credentials and a WCF service
 * endpoint, and exposes the endpoint binding's send and receive timeouts. Close and Dispose both
 * go to an abstract Dispose(Boolean) that derived clients implement.
 */
using System;

using System.ServiceModel.Description;
using System.Security.Authentication;

namespace RALROVO.Core.Access.Client
{
  public abstract class GenericServerClient : IDisposable
  {
    protected System.ServiceModel.Description.ServiceEndpoint m_Endpoint;

    ServerCredentials m_Credentials;
    [Obsolete]
    protected String m_SessionId;
    protected System.Uri m_BaseUri;

    public ServerCredentials Credentials
    {
      get { return m_Credentials; }
      set { m_Credentials = value; }
    }

    protected GenericServerClient(Uri baseUri)
    {
      m_BaseUri = baseUri;
    }

    protected abstract void Dispose(Boolean disposing);

    /// <summary>
    /// Reads and writes the binding on m_Endpoint, so a subclass must assign m_Endpoint before
    /// these are used, or a NullReferenceException follows.
    /// </summary>
    public TimeSpan ReceiveTimeout
    {
      get { return m_Endpoint.Binding.ReceiveTimeout; }
      set { m_Endpoint.Binding.ReceiveTimeout = value; }
    }

    public TimeSpan SendTimeout
    {
      get { return m_Endpoint.Binding.SendTimeout; }
      set { m_Endpoint.Binding.SendTimeout = value; }
    }

    #region IDisposable members
    /// <summary>
    /// Close and Dispose both pass true; nothing in this class calls the finalizer path.
    /// </summary>
    public void Close()
    {
      Dispose(true);
    }

    public void Dispose()
    {
      Dispose(true);
    }

    #endregion
  }
}
