using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using RALROVO.Core.Utility;

namespace RALROVO.Core.Access.Client
{
  /// <summary>
  /// Predek pro WCF AccessServer klienty.
  /// </summary>
  public abstract class GenericServerClient : IDisposable
  {
    #region << Konstruktory / Destruktory >>

    /// <summary>
    /// Konstruktor.
    /// </summary>
    /// <param name="baseUri">
    /// Bazove URI, na kterem bezi Access server
    /// </param>
    protected GenericServerClient(Uri baseUri)
    {
      // The URI is stored as given, with no null check.
      this.m_BaseUri = baseUri;
    }

    #endregion

    #region << Vlastnosti >>

    /// <summary>
    /// Kredenciály pro přihlášení k serveru
    /// </summary>
    public ServerCredentials Credentials
    {
      get => this.m_Credentials;
      set => this.m_Credentials = value;
    }

    /// <summary>
    /// Čas čekání klienta na obdržení odpovědi od serveru.
    /// </summary>
    /// <remarks>
    /// Pokud během tohoto času nedojde odpověď od serveru, WCF kanál je ukončen a je vyhozena časová chyba (timeout exception).
    /// 
    /// Jakékoliv pokusy o komunikaci s tímto Access klientem poté povedou k dalším chybám, protože kanál je uzavřen.
    /// 
    /// Je důležité si to uvědomit, pokud se provádějí sdílené operace. Pokud tedy často dochází k časovým chybám, je důležíté
    /// nastavit delší časy pro obdržení dat od serveru.
    /// </remarks>
    /// <value>
    /// Časová hodnota. Výchozí hodnota je 60 sekund.
    /// </value>
    public TimeSpan ReceiveTimeout
    {
      get
      {
        // m_Endpoint is never set in this class. A derived class must assign it before either
        // timeout property is read or written, or a NullReferenceException follows.
        return this.m_Endpoint.Binding.ReceiveTimeout;
      }
      set
      {
        this.m_Endpoint.Binding.ReceiveTimeout = value;
      }
    }

    /// <summary>
    /// Čas čekání klienta na odeslání dat na server.
    /// </summary>
    /// <value>
    /// Časová hodnota. Výchozí hodnota je 60 sekund.
    /// </value>
    public TimeSpan SendTimeout
    {
      get
      {
        return this.m_Endpoint.Binding.SendTimeout;
      }
      set
      {
        this.m_Endpoint.Binding.SendTimeout = value;
      }
    }

    #endregion

    #region << Abstract Members >>

    /// <summary>
    /// Close and Dispose both end up here with true. Implementations must therefore cope with being
    /// called more than once.
    /// </summary>
    protected abstract void Dispose(bool disposing);

    #endregion

    #region << Veřejné Metody >>

    /// <summary>
    /// Ukončí komunikaci se serverem.
    /// </summary>
    public void Close()
    {
      // Close is the same call as Dispose, so a closed client cannot be reopened through this
      // class.
      this.Dispose(true);
    }

    /// <summary>
    /// Ukončí komunikaci se serverem.
    /// </summary>
    public void Dispose()
    {
      this.Dispose(true);
    }

    #endregion

    #region << Atributy >>

    /// <summary>
    /// WCF Endpoint.
    /// </summary>
    protected ServiceEndpoint m_Endpoint;

    private ServerCredentials m_Credentials;

    /// <summary>
    /// Session ID vrácené serverem.
    /// </summary>
    [Obsolete]
    protected string m_SessionId;

    /// <summary>
    /// Cesta pro připojení k serveru.
    /// </summary>
    protected Uri m_BaseUri;

    #endregion
  }
}
