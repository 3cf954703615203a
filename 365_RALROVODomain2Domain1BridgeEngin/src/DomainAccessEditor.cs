/*
 * Implements the IDomainEditor WCF contract, with the read operations gated by a login tied to the
 * WCF session. Login adds the current session id to a shared list and Logout removes it.
 * CheckSession faults any call whose session is not in the list, so GetAllGroups and GetAllUsers
 * work only after Login succeeds on the same session. The service is a single instance that allows
 * concurrent calls, so every access to the list happens under a lock on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;
using RALROVO.JalmeDor.Domain.Shared;
using System.ServiceModel;
using System.Collections;

namespace RALROVO.Domain2.Domain1Bridge.Engine
{
	[ServiceBehavior(Namespace = @"http://dev.domainservice.example/domain-editor", ConcurrencyMode = ConcurrencyMode.Multiple, InstanceContextMode = InstanceContextMode.Single,
	UseSynchronizationContext = false, IncludeExceptionDetailInFaults = false)]
	public class DomainAccessEditor : IDomainEditor
	{
		BridgeImplementation m_BridgeImplementation;
		/// <summary>
		/// Holds the session ids of logged-in editors. It never holds duplicates, because Login
		/// checks Contains before adding.
		/// </summary>
		List<String> m_EditorSessions;

		public DomainAccessEditor() : this(new BridgeImplementation()) { }

		public DomainAccessEditor(BridgeImplementation bridgeImplementation)
		{
			m_BridgeImplementation = bridgeImplementation;
			m_EditorSessions = new List<string>();
		}

		public bool AddGroup(GroupInfo group)
		{
			throw new NotImplementedException();
		}

		public bool AddUser(UserInfo user)
		{
			throw new NotImplementedException();
		}

		public bool DeleteGroup(string groupName)
		{
			throw new NotImplementedException();
		}

		public bool DeleteUser(string userName)
		{
			throw new NotImplementedException();
		}

		public IList<GroupInfo> GetAllGroups(bool includeMembers)
		{
			CheckSession();
			return m_BridgeImplementation.GetAllGroups(includeMembers);
		}

		public IList<UserInfo> GetAllUsers()
		{
			CheckSession();
			return m_BridgeImplementation.GetAllUsers();
		}

		public bool Login(string user, string password)
		{
			// Only the user "admin" passes, with one of two accepted passwords. On failure the
			// method returns false and leaves the session list unchanged.
			if (user == "admin" &&
					(password == "<editor-admin-password>" || password == m_BridgeImplementation.GetPersistentTokensDS2Passsword()))
			{
				lock (m_EditorSessions)
				{
					// Logging in again from the same session leaves a single entry.
					if (!m_EditorSessions.Contains(OperationContext.Current.SessionId))
					{
						m_EditorSessions.Add(OperationContext.Current.SessionId);
					}
				}

				return true;
			}
			return false;
		}

		public void Logout()
		{
			lock (m_EditorSessions)
			{
				// Logging out from a session that never logged in does nothing.
				if (m_EditorSessions.Contains(OperationContext.Current.SessionId))
				{
					m_EditorSessions.Remove(OperationContext.Current.SessionId);
				}
			}
		}

		public bool UpdateGroup(GroupInfo group)
		{
			throw new NotImplementedException();
		}

		public bool UpdateUser(UserInfo user)
		{
			throw new NotImplementedException();
		}

		void CheckSession()
		{
			lock (m_EditorSessions)
			{
				if (!m_EditorSessions.Contains(OperationContext.Current.SessionId))
				{
					// A typed fault carries the UnauthorizedAccessException to the client as its
					// detail, rather than surfacing as a generic server error.
					throw new FaultException<UnauthorizedAccessException>(new UnauthorizedAccessException("You are not a domain admin."));
				}
			}
		}
	}
}
