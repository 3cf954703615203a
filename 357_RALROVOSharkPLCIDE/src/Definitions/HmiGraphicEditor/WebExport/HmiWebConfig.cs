/*
 * Builds the web configuration exported for an HMI device: page schemas, connections with their
 * variables, feature visibility and credentials, with per-user access derived from group
 * membership. CreateWebConfig first resolves each user's read and read-write groups, then maps the
 * features, then walks the pages. While walking the pages it creates connections on demand through
 * EnsureWebConfigConnection and merges variables that share commId, offset and length. A user set
 * filled along the way decides who gets credentials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Core.Service;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.WebExport
{
	[DataContract]
	public class HmiWebConfig
	{
		public HmiWebConfig()
		{
			this.Credentials = new List<Credentials>();
			this.Schemas = new List<Schema>();
			this.Connections = new List<Connection>();
			this.Features = new List<Feature>();
		}

		[DataMember(Name = "version", Order = 0)]
		public string Version { get; set; }

		[DataMember(Name = "passHashType", Order = 1)]
		public string PassHashType { get; set; }

		[DataMember(Name = "credentials", Order = 2, EmitDefaultValue = false)]
		public List<Credentials> Credentials { get; set; }

		[DataMember(Name = "schemas", Order = 3, EmitDefaultValue = false)]
		public List<Schema> Schemas { get; set; }

		[DataMember(Name = "connections", Order = 4, EmitDefaultValue = false)]
		public List<Connection> Connections { get; set; }

		[DataMember(Name = "features", Order = 5, EmitDefaultValue = false)]
		public List<Feature> Features { get; set; }

		/// <summary>
		/// featureMap and both page dictionaries must not be null, and defaultConnection may be
		/// null. connectionProfile is read only when a page has variables. When defaultConnection
		/// is given it is created first, so it leads the Connections list even if it gets no
		/// variables.
		/// </summary>
		public static HmiWebConfig CreateWebConfig(HmiGraphicTemplateEditorView editor,
			Item device,
			List<IGraphicEditorPageView> pagesForExport,
			Dictionary<IGraphicEditorPageView, List<LinkedVariable>> pageVariables,
			Dictionary<IGraphicEditorPageView, List<LinkedVariable>> pageSystemDateTimeVariables,
			ConnectionProfile connectionProfile,
			HmiData.Connection defaultConnection,
			Dictionary<GroupsParameters, string> featureMap
			)
		{
			var webConfig = new HmiWebConfig();
			webConfig.Version = "1.0";
			webConfig.PassHashType = "MD5";

			// prepare schemas
			var schemaPages = pagesForExport
				.Select(p => new
				{
					Page = p,
					Schema = new Schema
					{
						Id = p.Id,
						Title = p.Title
					}
				})
				.ToList();

			// Each user's group lists are built once here, so the checks below test list
			// membership instead of running GetGroups again.
			var userRights = UserRightsProperties.UserRightProperty.Get(device)
					.Select(u => new { User = u, ReadGroups = GetGroups(u, false).ToList(), ReadWriteGroups = GetGroups(u, true).ToList() })
					.ToList();

			// Collects users by reference, so a user reached through several features or pages is
			// still added once. Only these users get a Credentials entry.
			var usedUsers = new HashSet<UserRightsParameters>();

			if (featureMap.Count > 0)
			{
				foreach (var groupNamePair in featureMap)
				{
					var feature = new Feature();
					feature.Key = groupNamePair.Value;
					// The Select adds to usedUsers as a side effect, and this runs only because
					// ToList enumerates it here. Membership in either the read or the read-write
					// group of the feature grants visibility.
					feature.Access = userRights
						.Where(ur => ur.ReadGroups.Contains(groupNamePair.Key) || ur.ReadWriteGroups.Contains(groupNamePair.Key))
						.Select(u =>
						{
							usedUsers.Add(u.User);
							return u.User.Name;
						})
						.ToList();
					if (feature.Access.Count > 0)
						webConfig.Features.Add(feature);
				}
			}


			// ensure connections for page system variables
			if (defaultConnection != null)
				EnsureWebConfigConnection(webConfig, defaultConnection);

			// conresponding pages variables , system variables
			foreach (var schemaEntry in schemaPages.ToList())
			{
				// schemaPages is enumerated through a copy, because entries are removed from the
				// original below, and removing while enumerating the same list would throw.
				var page = schemaEntry.Page;

				var userGroup = page.UserGroup;
				// A page without a user group keeps its schema, but the schema gets no access
				// names and none of the page's variables are exported.
				if (!userGroup.HasValue)
					continue;

				var pageUserGroup = GroupsEditorHelpers.GetGroupById(userGroup.Value);

				// A group id that resolves to nothing drops the page from the exported schemas
				// entirely.
				if (pageUserGroup == null)
				{
					schemaPages.Remove(schemaEntry);
					continue;
				}

				var readableUserNames = new HashSet<string>();
				var writeableUserNames = new HashSet<string>();

				// Read-write membership puts a user into both sets, while read-only membership
				// adds the name only to the readable set. Users in neither group are skipped.
				foreach (var ur in userRights)
				{
					if (ur.ReadWriteGroups.Contains(pageUserGroup))
					{
						readableUserNames.Add(ur.User.Name);
						writeableUserNames.Add(ur.User.Name);
						usedUsers.Add(ur.User);
					}
					else if (ur.ReadGroups.Contains(pageUserGroup))
					{
						readableUserNames.Add(ur.User.Name);
						usedUsers.Add(ur.User);
					}
				}

				// ensure & fill system time variables
				List<LinkedVariable> pagevars;
				if (pageSystemDateTimeVariables.TryGetValue(page, out pagevars))
				{
					foreach (var pageVariable in pagevars)
					{
						// Every entry resolves to the same first profile connection and to its
						// first variable whose name starts with "systemTime_". Several entries
						// therefore merge into one web variable, whose HistoryId comes from the
						// entry that created it. If there is no connection or no such variable,
						// the entry is skipped.
						var c = connectionProfile.Connections.FirstOrDefault();
						if (c == null)
							continue;

						var connVar = c.Variables.FirstOrDefault(v => v.Name.StartsWith("systemTime_"));
						if (connVar == null)
							continue;

						// create connection if not exists
						var webConn = EnsureWebConfigConnection(webConfig, c);

						// find variable into connection variable table
						var variable = webConn.Variables.FirstOrDefault(
							v => v.CommId == connVar.UId
								&& v.Offset == connVar.Offset
								&& v.Length == connVar.Length
						);

						// create variable if not exists
						if (variable == null)
						{
							variable = new Variable
							{
								Name = connVar.Name,
								CommId = connVar.UId,
								Offset = (uint)connVar.Offset,
								Length = (uint)connVar.Length,
								Type = connVar.Type,
								HistoryId = pageVariable.HistoryId
							};
							webConn.Variables.Add(variable);
						}

						// writeable variables are also readable
						foreach (var name in readableUserNames)
							if (!variable.ReadAccess.Contains(name)) variable.ReadAccess.Add(name);
						// Write access is granted only for entries marked IsWrite, and only to
						// read-write users. Readers were added above in every case.
						if (pageVariable.IsWrite)
							foreach (var name in writeableUserNames)
								if (!variable.WriteAccess.Contains(name)) variable.WriteAccess.Add(name);
					}
				}

				// fill page variables
				{
					List<LinkedVariable> vars;
					if (pageVariables.TryGetValue(page, out vars))
					{
						foreach (var variable in vars)
						{
							var od = variable.OffsetData;
							// Variables with no offset data, or whose offset data is not marked
							// correct, are left out.
							if (od == null || !od.IsCorrect) continue;

							// Compares the lowercased profile name with the URI host, so a profile
							// named "PLC1" matches a variable whose Uri.Host is "plc1".
							var c = connectionProfile.Connections
											.FirstOrDefault(cp => cp.Name.ToLower() == variable.Uri.Host);
							if (c == null)
								continue;

							// create connection if not exists
							var webConn = EnsureWebConfigConnection(webConfig, c);

							// find variable
							var webConnVar = webConn.Variables.FirstOrDefault(
															wcv => wcv.CommId == od.UID
															&& wcv.Offset == od.Offset
															&& wcv.Length == od.Size);

							// create variable if not exists
							if (webConnVar == null)
							{
								// The type id is computed only when the variable is first created.
								// A later match, for example on another page, reuses the variable
								// and keeps the first HistoryId.
								int type = od.StType.GetVariableType(true).GetVariableTypeId();
								webConnVar = new Variable
								{
									Name = od.FullPath,
									CommId = od.UID,
									Offset = od.Offset,
									Length = od.Size,
									Type = type,
									HistoryId = variable.HistoryId
								};

								webConn.Variables.Add(webConnVar);
							}

							// writeable variables are also readable
							foreach (var name in readableUserNames)
								if (!webConnVar.ReadAccess.Contains(name)) webConnVar.ReadAccess.Add(name);
							if (variable.IsWrite)
								foreach (var name in writeableUserNames)
									if (!webConnVar.WriteAccess.Contains(name)) webConnVar.WriteAccess.Add(name);

						}
					}
				}

				// fill schema user access
				schemaEntry.Schema.Access.AddRange(readableUserNames);

			}


			// schemas
			webConfig.Schemas.AddRange(schemaPages.Select(l => l.Schema));

			// credentials
			foreach (var user in usedUsers)
			{
				webConfig.Credentials.Add
				(
					new Credentials
					{
						Name = user.Name,
						Pass = UserRightsExporter.HashPassword(user.Password, user.Name)
					}
				);
			}
			return webConfig;
		}

		/// <summary>
		/// Looks up the connection by exact, case-sensitive name and creates it only once. Later
		/// calls with the same name return the existing instance, and callers extend its variable
		/// list. Through the Password setter, the stored value is the MD5 hex of conn.Password
		/// rather than its text.
		/// </summary>
		static Connection EnsureWebConfigConnection(HmiWebConfig webConfig, HmiData.Connection conn)
		{
			var webConn = webConfig.Connections.FirstOrDefault(wc => wc.Name == conn.Name);
			if (webConn == null)
			{
				webConn = new Connection
				{
					Host = conn.HostnameOrIp,
					Port = conn.Port,
					Name = conn.Name,
					User = conn.UserName,
					Password = conn.Password,
					ProxyId = conn.ProxyId,
                    SscpAddress = conn.SscpAddress,
					Variables = new List<Variable>()
				};
				webConfig.Connections.Add(webConn);
			}

			return webConn;
		}

		/// <summary>
		/// Lazily yields the groups a user may read (write false) or read and write (write true). A
		/// null or empty id list yields nothing, and a list holding only -1 yields every distinct
		/// group. Otherwise it yields only the groups whose ID is in the list.
		/// </summary>
		static IEnumerable<GroupsParameters> GetGroups(UserRightsParameters user, bool write = false)
		{
			List<int> groupIds;
			if (write)
				groupIds = GroupsEditorHelpers.GetGroupIdList(user.ReadWriteGroups);
			else
				groupIds = GroupsEditorHelpers.GetGroupIdList(user.ReadGroups);

			if (groupIds != null)
			{
				if (groupIds.Count == 0)
				{
					yield break;
				}

				var allGroups = GroupsEditorHelpers.GetGroups(true).Distinct().ToList();

				if (groupIds.Count == 1 && groupIds[0] == -1)
				{
					foreach (var grup in allGroups)
					{
						yield return grup;
					}
				}
				else
				{
					foreach (var grup in allGroups.Where(g => groupIds.Contains(g.ID)))
					{
						yield return grup;
					}
				}
			}
		}

	}
}
