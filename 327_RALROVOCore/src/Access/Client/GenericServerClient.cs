/*
 * Defines the authentication reply exchanged with a RALROVO server and the base class for WCF
 * clients that talk to it. AuthenticationResponse can travel in two ways: as a data contract with
 * one- and two-letter member names, or through the RALROVO serializer, which writes those same
 * names as attributes in a single XML namespace. GenericServerClient holds the endpoint,
 * credentials and base URI for derived clients. Its timeout properties pass straight through to
 * the endpoint binding, and both Close and Dispose route into the derived Dispose(bool).
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace RALROVO.Core.Access.Client
{
	/// <summary>
	/// Carries the identity of an authenticated session: the domain and login, the token, and an
	/// optional second domain and login in the AuthUser fields.
	/// </summary>
	[Persistence.Serialization.SerializationGuidAttribute("7E79CDD1-5739-49B0-825D-A9DA5D9F91CF")]
	[System.Runtime.Serialization.DataContract(Name = "authResp")]
	public struct AuthenticationResponse : Persistence.Serialization.IRalrovoSerializable
	{
		public string DefaultName => "authResp";

		/// <summary>
		/// Reads the GUID from the SerializationGuidAttribute on the runtime type, so every
		/// instance reports the same value.
		/// </summary>
		public System.Guid TypeId => Persistence.Serialization.SerializationGuidAttribute.GetTypeGuid(this.GetType());

		[System.Runtime.Serialization.DataMember(Name = "d")]
		public string Domain;

		[System.Runtime.Serialization.DataMember(Name = "l")]
		public string Login;

		[System.Runtime.Serialization.DataMember(Name = "ad")]
		public string AuthUserDomain;

		[System.Runtime.Serialization.DataMember(Name = "al")]
		public string AuthUserLogin;

		[System.Runtime.Serialization.DataMember(Name = "t")]
		public string Token;

    [Obsolete("Use constructor with domain")]
    public AuthenticationResponse(string login, string token) : this(null, login, token) { }

    public AuthenticationResponse(string domain, string login, string token)
		{
			Domain = domain;
      Login = login;
      Token = token;
      // A struct constructor here must assign every field, so the AuthUser pair is set to null
      // explicitly.
      AuthUserDomain = null;
      AuthUserLogin = null;
		}

    public AuthenticationResponse(string domain, string login, string token, string authUserDomain, string authUserLogin)
    {
			Domain = domain;
      Login = login;
      Token = token;

      AuthUserDomain = authUserDomain;
      AuthUserLogin = authUserLogin;
    }

    public override string ToString()
		{
			return $"{nameof(Domain)}: {Domain}, {nameof(Login)}: {Login}, {nameof(Token)}: {Token}";
		}

		/// <summary>
		/// All five strings are null in Empty, the same as in a default-constructed value.
		/// </summary>
		public static readonly AuthenticationResponse Empty = default;

		/// <summary>
		/// Each value is written as an attribute in the auth namespace under its data-member name,
		/// and only when its paired null check passes; a value that is not written comes back
		/// missing to the reader.
		/// </summary>
		public void WriteTo(Persistence.Serialization.IWriter writer)
		{
			if (Login != null)
				writer.WriteValueAsAttribute<string>("http://ns.example/auth", "d", Domain);
			if (Login != null)
				writer.WriteValueAsAttribute<string>("http://ns.example/auth", "l", Login);
			if (Token != null)
				writer.WriteValueAsAttribute<string>("http://ns.example/auth", "t", Token);
			if (AuthUserLogin != null)
				writer.WriteValueAsAttribute<string>("http://ns.example/auth", "ad", AuthUserDomain);
			if (AuthUserLogin != null)
				writer.WriteValueAsAttribute<string>("http://ns.example/auth", "al", AuthUserLogin);
		}

		/// <summary>
		/// Reads all five attributes unconditionally; any that were not written come back as null
		/// through the default argument.
		/// </summary>
		public void ReadFrom(Persistence.Serialization.IReader reader)
		{
			Domain = reader.ReadValueAsAttribute<string>("http://ns.example/auth", "d", null);
			Login = reader.ReadValueAsAttribute<string>("http://ns.example/auth", "l", null);
			Token = reader.ReadValueAsAttribute<string>("http://ns.example/auth", "t", null);
			AuthUserDomain = reader.ReadValueAsAttribute<string>("http://ns.example/auth", "ad", null);
			AuthUserLogin = reader.ReadValueAsAttribute<string>("http://ns.example/auth", "al", null);
		}
	}

	public abstract class GenericServerClient : IDisposable
  {
    /// <summary>
    /// Derived clients put their cleanup here; both Close and Dispose pass true.
    /// </summary>
    protected abstract void Dispose(bool disposing);

    #region Fields

    /// <summary>
    /// The current WCF endpoint.
    /// </summary>
    protected ServiceEndpoint m_Endpoint;
    private ServerCredentials m_Credentials;

		[Obsolete()]
		protected string m_SessionId;
    protected Uri m_BaseUri;

    #endregion // Fields

    #region Properties

    /// <summary>
    /// Gets or sets the credential used to create a new RALROVO session.
    /// </summary>
    public ServerCredentials Credentials
    {
      get { return m_Credentials; }
      set { m_Credentials = value; }
    }

    #endregion // Properties

    #region Constructors

    protected GenericServerClient(Uri baseUri)
    {
      m_BaseUri = baseUri;
    }

    #endregion // Protected constructors

    #region Public properties

    /// <summary>
    /// Gets or sets the time span for server execution.
    /// </summary>
    public TimeSpan ReceiveTimeout
    {
      // This property and SendTimeout read and write the binding of m_Endpoint directly, so a
      // derived class must set m_Endpoint first, or these throw NullReferenceException.
      get
      {
        return m_Endpoint.Binding.ReceiveTimeout;
      }
      set
      {
        m_Endpoint.Binding.ReceiveTimeout = value;
      }
    }

    public TimeSpan SendTimeout
    {
      get
      {
        return m_Endpoint.Binding.SendTimeout;
      }
      set
      {
        m_Endpoint.Binding.SendTimeout = value;
      }
    }

    #endregion // Properties

    #region Public methods

    public void Close()
    {
      Dispose(true);
    }

    #endregion // Pubic methods

    #region IDisposable Members

    public void Dispose()
    {
      Dispose(true);
    }

    #endregion // IDisposable
  }
}
