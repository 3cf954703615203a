/*
 * Keeps login sessions keyed by GUID, each with its rights and a sliding expiration. Every
 * AddOrUpdate or GetSessionRights call pushes that session's expiration to now plus its TTL.
 * Expired sessions are purged lazily on those same calls, since no timer runs. An unknown or
 * expired GUID gets SessionRights.None. Each method works under a lock on the Hashtable, which is
 * reentrant, so the nested RemoveExpired call can take it again.
 */
using System;
using System.Collections;

namespace RALROVO.AlvoTix.WebServer
{
	/// <summary>
	/// Flags allow combined values, such as Read | Write = 3.
	/// </summary>
	[Flags()]
	public enum SessionRights
	{
		None = 0,
		Read = 1,
		Write = 2,
	}

	internal class SessionItem
	{
		public const string NOT_LOGGED_IN_TEXT = "You are not logged in. Use the \"Login\" button.";
		public const string WRONG_LOGIN_TEXT =  "Wrong login.";
		public const string NOT_LOGGED_IN_REASON = "login";

		private Guid m_guid;
		private SessionRights m_rights;
		private DateTime m_expiration;
		private TimeSpan m_session_ttl;

		public Guid GUID
		{
			get { return m_guid; }
		}

		public SessionRights Rights
		{
			get { return m_rights; }
			set { m_rights = value; }
		}

		public DateTime Expiration
		{
			get { return m_expiration; }
			set { m_expiration = value; }
		}

		internal TimeSpan SessionTTL
		{
			get { return m_session_ttl; }
		}

		public SessionItem(Guid guid, SessionRights rights, TimeSpan session_ttl)
		{
			m_guid = guid;
			m_rights = rights;
			m_session_ttl = session_ttl;
			m_expiration = DateTime.UtcNow + session_ttl;
		}
	}

	internal class Sessions
	{
		public Hashtable m_sessions;

		public Sessions()
		{
			m_sessions = new Hashtable();
		}

		/// <summary>
		/// For an existing session, only the rights and expiration change; it keeps the TTL it was
		/// created with, and the session_ttl argument is then ignored.
		/// </summary>
		public void AddOrUpdate(Guid session_guid, SessionRights rights, TimeSpan session_ttl)
		{
			lock (m_sessions)
			{
				SessionItem session = m_sessions[session_guid] as SessionItem;
				if (session == null)
				{
					session = new SessionItem(session_guid, rights, session_ttl);
					m_sessions.Add(session_guid, session); 
				}
				session.Rights = rights;
				session.Expiration = DateTime.UtcNow + session.SessionTTL;
				RemoveExpired();
			}
		}

		/// <summary>
		/// Collects the expired GUIDs first and removes them afterwards, because removing entries
		/// while enumerating Values would throw.
		/// </summary>
		private void RemoveExpired()
		{
			lock (m_sessions)
			{
				ArrayList expired_guids = new ArrayList();

				DateTime utc_now = DateTime.UtcNow;
				foreach (SessionItem session in m_sessions.Values)
					if ((session != null) && (session.Expiration < utc_now))
						expired_guids.Add(session.GUID);

				for (int K = 0; K < expired_guids.Count; K++)
					m_sessions.Remove(expired_guids[K] as Guid?);
			}
		}

		/// <summary>
		/// A successful lookup also extends the session, so any activity keeps it alive.
		/// </summary>
		public SessionRights GetSessionRights(Guid guid)
		{
			lock (m_sessions)
			{
				RemoveExpired();

				SessionItem session = m_sessions[guid] as SessionItem;
				if (session != null)
				{
					session.Expiration = DateTime.UtcNow + session.SessionTTL;
					return session.Rights;
				}
				
				return SessionRights.None;
			}
		}
	}
}
