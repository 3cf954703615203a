/*
 * Identifies a connected principal on the server side and holds its principal object, revision
 * Guid, optional password hash and re-authentication time. The key is built from the identity name
 * for credential logins, which also hash the password, or from a token for token logins. All key
 * equality works on the prefixed id string.
 */
using System;
using RALROVO.Core.Access.Authentication;

namespace RALROVO.Core.Access.Server
{
	public sealed class ConnectedPrincipal
	{
		private ConnectedPrincipalKey m_PrincipalKey;
		private DateTime m_ExpirationAndReauthenticationTime;
		private PrincipalBase m_Principal;
		private DataHash m_PasswordHash;
		private Guid m_RevisionHash;

		public ConnectedPrincipalKey PrincipalKey {
			get { return m_PrincipalKey; }
		}
		public PrincipalBase Principal {
			get { return m_Principal; }
		}
		public Guid RevisionHash {
			get { return m_RevisionHash; }
		}

		internal DateTime ExpirationAndReauthenticationTime_ReqConnectionsLock {
			get {
				return m_ExpirationAndReauthenticationTime;
			}
			set {
				m_ExpirationAndReauthenticationTime = value;
			}
		}

		private ConnectedPrincipal()
		{
		}

		public DataHash PasswordHash {
			get {
				return m_PasswordHash;
			}
			internal set {
				m_PasswordHash = value;
			}
		}

		/// <summary>
		/// The identity name becomes the key id, so a null or empty name makes the key constructor
		/// throw before any field is set.
		/// </summary>
		public ConnectedPrincipal(PrincipalBase principal, PasswordEntry password, Guid revisionHash)
		{
			m_PrincipalKey = new ConnectedPrincipalKey(true, principal.Identity.Name);
			m_ExpirationAndReauthenticationTime = DateTime.MinValue;
			m_Principal = principal;
			m_RevisionHash = revisionHash;
			m_PasswordHash = password.ComputeHash();
		}

		/// <summary>
		/// No password hash is computed on the token path.
		/// </summary>
		public ConnectedPrincipal(PrincipalBase principal, string token, Guid revisionHash)
		{
			m_PrincipalKey = new ConnectedPrincipalKey(false, token);
			m_ExpirationAndReauthenticationTime = DateTime.MinValue;
			m_RevisionHash = revisionHash;
			m_Principal = principal;
		}

		internal static readonly TimeSpan ReauthenticationPeriod
			= TimeSpan.FromSeconds(30);
	}

	public struct ConnectedPrincipalKey
	{
		private const string TokenPrefix = "T:";
		private const string CredentialsPrefix = "C:";

		private string m_Id;
		private bool m_CredentialsBased;

		public bool CredentialsBased {
			get { return m_CredentialsBased; }
		}

		public ConnectedPrincipalKey(bool credentials, string id)
		{
			if(String.IsNullOrEmpty(id)) {
				throw new ArgumentNullException("id");
			}
			// The flag is stored and the prefix is picked in one step. For example, id "abc"
			// becomes "C:abc" for credentials and "T:abc" for a token, so the two never compare
			// equal.
			m_Id = ((m_CredentialsBased = credentials) ? CredentialsPrefix : TokenPrefix) + id;
		}

		public static bool operator ==(ConnectedPrincipalKey x, ConnectedPrincipalKey y)
		{
			return x.m_Id == y.m_Id;
		}

		public static bool operator !=(ConnectedPrincipalKey x, ConnectedPrincipalKey y)
		{
			return x.m_Id != y.m_Id;
		}

		public override bool Equals(object obj)
		{
			return obj is ConnectedPrincipalKey && m_Id == ((ConnectedPrincipalKey)obj).m_Id;
		}

		public override int GetHashCode()
		{
			// A default key has a null id. It hashes to 0 and equals other default keys.
			return m_Id != null ? m_Id.GetHashCode() : 0;
		}

		public override string ToString()
		{
			return m_Id;
		}
	}
}
