/*
 * Describes client-side WCF basic HTTP and HTTPS binding options as plain objects and keeps a
 * process-wide registry of them by key. Each settings object starts with defaults already filled
 * in. The non-generic base sets timeouts, sizes, encoding and reader quotas, and the generic base
 * adds a security object of its type parameter, whose own constructor sets the transport and
 * message credential types. The HTTP and HTTPS classes differ only in which security-mode enum
 * their security object carries. Callers register an instance under a string key and later fetch
 * it cast to the type they expect.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace RALROVO.Core.Ntp.Access.Client
{
  // Never mind, I don't use enough methods to fill this class with all existing options in WCF binding setting
  public abstract class ClientBindingSettingBase
  {
    /// <summary>
    /// Assigns all thirteen properties: one-minute timeouts, a limit of ten million for buffer,
    /// pool and received-message sizes, UTF-8 text, buffered transfer, no cookies, no proxy bypass
    /// for local addresses, no default web proxy, and fresh reader quotas.
    /// </summary>
    public ClientBindingSettingBase()
    {
      // Initialize with some adequate default values
      CloseTimeout = new System.TimeSpan(0, 1, 0);
			OpenTimeout = new System.TimeSpan(0, 1, 0);
			ReceiveTimeout = new System.TimeSpan(0, 1, 0);
			SendTimeout = new System.TimeSpan(0, 1, 0);
			AllowCookies = false;
			BypassProxyOnLocal = false;
			MaxBufferSize = 10000000;
			MaxBufferPoolSize = 10000000;
			MaxReceivedMessageSize = 10000000;
			TextEncoding = System.Text.Encoding.UTF8;
			TransferMode = TransferMode.Buffered;
			UseDefaultWebProxy = false;
      ReaderQuotas = new ClientBindingSettingReaderQuotas();
    }

    #region Properties

    public System.TimeSpan CloseTimeout { get; set; }

    public System.TimeSpan OpenTimeout { get; set; }

    public System.TimeSpan ReceiveTimeout { get; set; }

    public System.TimeSpan SendTimeout { get; set; }

    public bool AllowCookies { get; set; }

    public bool BypassProxyOnLocal { get; set; }

    public int MaxBufferSize { get; set; }

    public int MaxBufferPoolSize { get; set; }

    public int MaxReceivedMessageSize { get; set; }

    public System.Text.Encoding TextEncoding { get; set; }

    public System.ServiceModel.TransferMode TransferMode { get; set; }

    public bool UseDefaultWebProxy { get; set; }

    public ClientBindingSettingReaderQuotas ReaderQuotas { get; set; }

    #endregion // Properties
  }

  /// <summary>
  /// The new() constraint lets this constructor create the security object. The non-generic base
  /// constructor runs first, so every instance gets both the general defaults and the security
  /// defaults.
  /// </summary>
  public abstract class ClientBindingSettingBase<TSecurity> : ClientBindingSettingBase where TSecurity : ClientBindingSettingSecurity, new()
  {
    public ClientBindingSettingBase()
    {
      this.Security = new TSecurity();
    }

    public TSecurity Security { get; set; }
  }

  public class ClientBindingSettingReaderQuotas
  {
    /// <summary>
    /// Defaults: nesting depth 32, string content length 40,000, array length 100,000, 4,096 bytes
    /// per read and 16,384 name-table characters.
    /// </summary>
    public ClientBindingSettingReaderQuotas()
    {
      // Initialize with some adequate default values
      MaxDepth = 32;
      MaxStringContentLength = 40000;
      MaxArrayLength = 100000;
      MaxBytesPerRead = 4096;
      MaxNameTableCharCount = 16384;
    }

    #region Properties

    public int MaxDepth { get; set; }

    public int MaxStringContentLength { get; set; }

    public int MaxArrayLength { get; set; }

    public int MaxBytesPerRead { get; set; }

    public int MaxNameTableCharCount { get; set; }

    #endregion // Properties
  }

  public abstract class ClientBindingSettingSecurity
  {
    /// <summary>
    /// Creates both parts with their own defaults: no HTTP client or proxy credential on the
    /// transport, and a user-name credential on the message.
    /// </summary>
    public ClientBindingSettingSecurity()
    {
      Transport = new ClientBindingSettingSecurityTransport();
      Message = new ClientBindingSettingSecurityMessage();
    }

    #region Properties

    public ClientBindingSettingSecurityTransport Transport { get; set; }

    public ClientBindingSettingSecurityMessage Message { get; set; }

    #endregion // Properties
  }

  public class ClientBindingSettingSecurityTransport
  {
    public ClientBindingSettingSecurityTransport()
    {
      // Initialize with some adequate default values
      ClientCredentialType = HttpClientCredentialType.None;
      ProxyCredentialType = HttpProxyCredentialType.None;
    }

    #region Properties

    public HttpClientCredentialType ClientCredentialType { get; set; }

    public HttpProxyCredentialType ProxyCredentialType { get; set; }

    #endregion // Properties
  }

  public class ClientBindingSettingSecurityMessage
  {
    public ClientBindingSettingSecurityMessage()
    {
      // Initialize with some adequate default values
      ClientCredentialType = BasicHttpMessageCredentialType.UserName;
    }

    #region Properties

    public BasicHttpMessageCredentialType ClientCredentialType { get; set; }

    #endregion // Properties
  }

  public class ClientBindingSettingBasicHttp : ClientBindingSettingBase<ClientBindingSettingSecurityHttp>
  {
    public ClientBindingSettingBasicHttp()
    { }
  }

  public class ClientBindingSettingSecurityHttp : ClientBindingSettingSecurity
  {
    /// <summary>
    /// Plain HTTP starts with security mode None, while the HTTPS variant below starts with
    /// Transport.
    /// </summary>
    public ClientBindingSettingSecurityHttp()
    {
      // Initialize with some adequate default values
      SecurityMode = BasicHttpSecurityMode.None;
    }

    #region Properties

    public BasicHttpSecurityMode SecurityMode { get; set; }

    #endregion // Properties
  }

  public class ClientBindingSettingBasicHttps : ClientBindingSettingBase<ClientBindingSettingSecurityHttps>
  {
    public ClientBindingSettingBasicHttps()
    { }
  }

  public class ClientBindingSettingSecurityHttps : ClientBindingSettingSecurity
  {
    public ClientBindingSettingSecurityHttps()
    {
      // Initialize with some adequate default values
      SecurityMode = BasicHttpsSecurityMode.Transport;
    }

    #region Properties

    public BasicHttpsSecurityMode SecurityMode { get; set; }

    #endregion // Properties
  }

  public static class ClientBindingSettingController
  {
    static ClientBindingSettingController()
    {
      m_Register = new Dictionary<string, ClientBindingSettingBase>();
      m_RegisterLock = new object();
    }

    /// <summary>
    /// Shared by the whole process; every access takes m_RegisterLock.
    /// </summary>
    private static Dictionary<string, ClientBindingSettingBase> m_Register;
    private static object m_RegisterLock;

    /// <summary>
    /// Replaces any setting already stored under the same key; a null key makes the dictionary
    /// throw.
    /// </summary>
    public static void RegisterBindingSetting(string key, ClientBindingSettingBase clientBindingSettingBase)
    {
      lock (m_RegisterLock)
        m_Register[key] = clientBindingSettingBase;
    }

    /// <summary>
    /// Returns null both when the key is absent and when the stored object is not a T, because the
    /// result goes through an as cast.
    /// </summary>
    public static T GetBindingSetting<T>(string key) where T: ClientBindingSettingBase
    {
      lock (m_RegisterLock)
      {
        if (m_Register.ContainsKey(key))
          return m_Register[key] as T;
      }

      return null;
    }
  }
}
