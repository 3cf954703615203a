/*
 * Serializable user and group lists for the user management reply. WriteTo writes each list only
 * when it has items, and ReadFrom turns a missing list into an empty array, so null and empty
 * lists both read back as empty arrays. Empty is the default struct value, with both arrays null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.DomainWrapper.Client;

namespace RALROVO.SCADA.Shared.UserManagement
{
	[SerializationGuid("470FD58F-8729-4252-967F-D76D1357375A")]
	public struct GetUsersAndGroupsResponse : IRalrovoSerializable
	{
		public const string UserManagementXmlNamespace = "http://dev.jalmedor.eu/scada/user-mgmnt";

		private const string DomainWrapperClientXmlNamespace = "http://dev.jalmedor.eu/scada/projects/domainWrapperClient";

		public static readonly GetUsersAndGroupsResponse Empty;

		/// <summary>
		/// As struct fields, these arrays are shared, not copied, when the struct is copied.
		/// </summary>
		public DomainWrapperClient.User[] Users;

		public DomainWrapperClient.Group[] Groups;

		public string DefaultName
		{
			get
			{
				return "ugResp";
			}
		}

		public Guid TypeId
		{
			get
			{
				return SerializationGuidAttribute.GetTypeGuid(GetType());
			}
		}

		public GetUsersAndGroupsResponse(DomainWrapperClient.User[] users, DomainWrapperClient.Group[] groups)
		{
			Users = users;
			Groups = groups;
		}

		public void WriteTo(IWriter writer)
		{
			if (Users != null && Users.Length != 0)
			{
				writer.WriteListOfObjects(DomainWrapperClientXmlNamespace, "users", "user", Users);
			}
			if (Groups != null && Groups.Length != 0)
			{
				writer.WriteListOfObjects(DomainWrapperClientXmlNamespace, "groups", "group", Groups);
			}
		}

		public void ReadFrom(IReader reader)
		{
			// A null list is replaced by an empty array, so after reading, callers never see null.
			IList<DomainWrapperClient.User> users = reader.ReadListOfObjects<DomainWrapperClient.User>(DomainWrapperClientXmlNamespace, "users", "user", new object[0]);
			if (users != null)
			{
				Users = users.ToArray();
			}
			else
			{
				Users = new DomainWrapperClient.User[0];
			}
			IList<DomainWrapperClient.Group> groups = reader.ReadListOfObjects<DomainWrapperClient.Group>(DomainWrapperClientXmlNamespace, "groups", "group", new object[0]);
			if (groups != null)
			{
				Groups = groups.ToArray();
			}
			else
			{
				Groups = new DomainWrapperClient.Group[0];
			}
		}
	}
}
