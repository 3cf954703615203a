using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Shared.StatServerCommon;
using RALROVO.Domain2.Shared.Utilites.Base;
using RALROVO.Domain2.Store;
using RALROVO.StatServer.Shared;
using Newtonsoft.Json;

namespace RALROVO.Domain2.Engine.ApiImpl
{
	[ServiceBehavior(Namespace = "http://api.example/DS_API_REST",
ConcurrencyMode = ConcurrencyMode.Multiple,
InstanceContextMode = InstanceContextMode.Single,
UseSynchronizationContext = false,
IncludeExceptionDetailInFaults = true)]
	public partial class Domain2API_Impl : I_DS_API
	{
		#region OLD - SOON REMOVE
		#region PROPERTIES, FIELDS

		private readonly Dictionary<string, DateTime> m_UnauthenticationCalls = new Dictionary<string, DateTime>();

		private Guid m_TestGuid = new Guid("00000000-0000-0000-0000-000000000011"); // GUID pro test.group

		async Task<GroupInfo> GetGroupByFullyQualifiedName(string fullyQualifiedName, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			Dictionary<string, string> groupSelectGridWhereDef = new Dictionary<string, string>();
			groupSelectGridWhereDef.Add("GroupDetail.FullyQualifiedName", fullyQualifiedName);
			// An exact name match is expected. Zero rows and more than one row both raise
			// GroupNotFound, so callers always get exactly one group.
			List<GroupInfo> sourceGroup = await Store.Store.GetInstance().GetGroupInfoAsync(null, null, groupSelectGridWhereDef, null, null, null, false, true, false, false, transactionName, auditMessageCtx);
			// kontrola validni odpovedi
			if ((sourceGroup == null) || (sourceGroup.Count == 0))
			{
				throw new DomainException(DomainExceptionType.GroupNotFound, "Group not found: " + fullyQualifiedName);
			}

			if (sourceGroup.Count > 1)
			{
				throw new DomainException(DomainExceptionType.GroupNotFound, "Too many groups found: " + fullyQualifiedName);
			}

			return sourceGroup[0];
		}

		async Task UpdateUserLastUpdateAsync(Guid authUserGuid, Guid userGuid)
		{
			// The timestamp is taken in UTC on this server, not by the store.
			await Store.Store.GetInstance().UpdateUserLastUpdateAsync(authUserGuid, userGuid, DateTime.UtcNow, null, null, true);
		}

		async Task UpdateGroupLastUpdateAsync(Guid authUserGuid, Guid groupGuid)
		{
			await Store.Store.GetInstance().UpdateGroupLastUpdateAsync(authUserGuid, groupGuid, DateTime.UtcNow, null, null, true);
		}

		IEnumerable<PermissionInfo> FilterPermissionListToFrontend(IEnumerable<PermissionInfo> inputList)
		{
			// The result is lazy, so the filter runs each time it is enumerated. The listed
			// permission keys are always removed.
			return inputList.Where(
				x =>
				    x.Permission.Key != PermissionDataKeys.PermissionKeys.DomainList_Show
				    && x.Permission.Key != PermissionDataKeys.PermissionKeys.DomainList_Manage
				    && x.Permission.Key != PermissionDataKeys.PermissionKeys.DomainInfo_Show
				    && x.Permission.Key != PermissionDataKeys.PermissionKeys.GroupInfo_ShowGroupWide
				    && x.Permission.Key != PermissionDataKeys.PermissionKeys.GroupInfo_ManageGroupWide
				    && x.Permission.Key != PermissionDataKeys.PermissionKeys.GroupInfo_Delete
				    && x.Permission.Key != PermissionDataKeys.PermissionKeys.GroupList_Show
				    && x.Permission.Key != PermissionDataKeys.PermissionKeys.HintProvider_Show
				);
		}

		UserInfoBase CreateNewUserBaseInfoWithOnlyBaseDataAndFakeItToNativeDomainOfCallingUser(UserInfoBase sourceUserInfo, DomainInfoRole.DomainInfoRoleKeys_Role? domainInfoRoleInNativeDomain, Guid? nativeDomainOfCallingUser)
		{
			// Only base fields are copied. The role comes from the argument, not from the source,
			// and the effective permissions are kept only for the given domain; a null domain
			// keeps just the entries whose Domain is null.
			return new UserInfoBase
			{
				Guid = sourceUserInfo.Guid,
				DomainInfoRole = (sourceUserInfo.DomainInfoRole == null)
					? null
					: new DomainInfoRole
					{
						DomainInfo = (sourceUserInfo.DomainInfoRole.DomainInfo == null)
							? new DomainInfoDetail { Guid = sourceUserInfo.OwnerContext_Domain }
							: new DomainInfoDetail
							{
								DomainName = sourceUserInfo.DomainInfoRole.DomainInfo.DomainName,
								Guid = sourceUserInfo.DomainInfoRole.DomainInfo.Guid
							},
						Role = domainInfoRoleInNativeDomain,
						Guid = nativeDomainOfCallingUser
					},
				PermissionInfo_Effective = (sourceUserInfo.PermissionInfo_Effective == null ? null : sourceUserInfo.PermissionInfo_Effective.Where(x => x.Domain == nativeDomainOfCallingUser).ToList()), // atribut je ale oznacen jako INTERNI, takze by ho nemel UserFE dostat
				UserInfoBaseData = (sourceUserInfo.UserInfoBaseData == null)
					? null
					: new UserInfoBaseData { FullyQualifiedName = sourceUserInfo.UserInfoBaseData.FullyQualifiedName, Guid = sourceUserInfo.Guid, Login = sourceUserInfo.UserInfoBaseData.Login },
				OwnerContext_User = sourceUserInfo.OwnerContext_Domain,
				OwnerContext_Domain = nativeDomainOfCallingUser ?? sourceUserInfo.OwnerContext_Domain, // kdo vlastni tohoto user - samozrejme jeho domena
			};
		}

		GroupInfo CreateNewGroupInfoWithOnlyBaseDataAndFakeItToNativeDomainOfCallingUser(GroupInfo sourceGroupInfo, DomainInfoRole.DomainInfoRoleKeys_Role? domainInfoRoleInNativeDomain, Guid? nativeDomainOfCallingUser)
		{
			// This builds the same shallow copy for a group. Any field not listed here, including
			// the DomainInfoRole_Add and DomainInfoRole_Remove dictionaries, comes out at its
			// default value.
			return new GroupInfo
			{
				Guid = sourceGroupInfo.Guid,
				DomainInfoRole = (sourceGroupInfo.DomainInfoRole == null)
					? null
					: new DomainInfoRole
					{
						DomainInfo = (sourceGroupInfo.DomainInfoRole.DomainInfo == null)
							? new DomainInfoDetail { Guid = sourceGroupInfo.OwnerContext_Domain }
							: new DomainInfoDetail
							{
								DomainName = sourceGroupInfo.DomainInfoRole.DomainInfo.DomainName,
								Guid = sourceGroupInfo.DomainInfoRole.DomainInfo.Guid
							},
						Role = domainInfoRoleInNativeDomain,
						Guid = nativeDomainOfCallingUser
					},
				PermissionInfo_Effective = (sourceGroupInfo.PermissionInfo_Effective == null ? null : sourceGroupInfo.PermissionInfo_Effective.Where(x => x.Domain == nativeDomainOfCallingUser).ToList()), // atribut je ale oznacen jako INTERNI, takze by ho nemel UserFE dostat
				GroupDetail = (sourceGroupInfo.GroupDetail == null)
					? null
					: new GroupDetail { FullyQualifiedName = sourceGroupInfo.GroupDetail.FullyQualifiedName, Guid = sourceGroupInfo.Guid, Name = sourceGroupInfo.GroupDetail.Name },
				OwnerContext_User = sourceGroupInfo.OwnerContext_Domain,
				OwnerContext_Domain = nativeDomainOfCallingUser ?? sourceGroupInfo.OwnerContext_Domain, // kdo vlastni tohoto user - samozrejme jeho domena
			};
		}

		DomainInfoRole CreateNewDomainInfoRoleWithOnlyBaseDataAndFakeItToNativeDomainOfCallingUser(DomainInfoRole sourceDoaminInfoRole, Guid? nativeDomainOfCallingUser, Guid? guidOfCallingUser)
		{
			// The role is copied from the source. The owner domain and owner user fall back to the
			// source values when the arguments are null.
			return new DomainInfoRole
			{
				DomainInfo = (sourceDoaminInfoRole.DomainInfo == null)
					? new DomainInfoDetail { Guid = sourceDoaminInfoRole.OwnerContext_Domain }
					: new DomainInfoDetail
					{
						DomainName = sourceDoaminInfoRole.DomainInfo.DomainName,
						Guid = sourceDoaminInfoRole.DomainInfo.Guid
					},
				Role = sourceDoaminInfoRole.Role,
				Guid = nativeDomainOfCallingUser,
				OwnerContext_Domain = nativeDomainOfCallingUser ?? sourceDoaminInfoRole.OwnerContext_Domain,
				OwnerContext_User = guidOfCallingUser ?? sourceDoaminInfoRole.OwnerContext_User
			};
		}

		/// <summary>
		/// ziskava externi uzivatele k domene
		/// </summary>
		/// <param name="domainId"></param>
		/// <param name="transactionName"></param>
		/// <param name="auditMessageCtx"></param>
		/// <returns></returns>
		private async Task<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>> GetDomainExternalUsersAsync_InternalMerged(Guid domainId, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			// Both lists are read for the same domain and differ only in the seventh flag, so a
			// user seen in both is merged rather than listed twice.
			List<UserInfo> sourceUserListDomainViewExternal = await Store.Store.GetInstance().GetUserInfoAsync(null, domainId, null, null, null, null, false, true, false, false, transactionName, auditMessageCtx, false);
			List<UserInfo> sourceUserListDomainViewInternal = await Store.Store.GetInstance().GetUserInfoAsync(null, domainId, null, null, null, null, true, true, false, false, transactionName, auditMessageCtx, false);

			// Keeps one entry per user holding the highest role seen across both lists; for
			// example roles 2 then 5 leave 5, roles 5 then 2 also leave 5.
			Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role> dictMerge = new Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>();

			foreach (UserInfo userInfo in sourceUserListDomainViewExternal)
			{
				// The casts to Guid and to the role enum throw InvalidOperationException when the
				// stored value is null, so every returned user must carry a Guid and a role.
				if (dictMerge.ContainsKey((Guid)userInfo.Guid))
				{
					//uzivatel je v seznamu uz.
					DomainInfoRole.DomainInfoRoleKeys_Role role = dictMerge[(Guid)userInfo.Guid];
					// A lifted comparison with a null role is false, so a null role never replaces
					// the stored one.
					if (userInfo.DomainInfoRole.Role > role)
					{
						//token bude vyssi nez ten predchozi, tak ho zanes do seznamu roli
						dictMerge[(Guid)userInfo.Guid] = (DomainInfoRole.DomainInfoRoleKeys_Role)userInfo.DomainInfoRole.Role;
					}
				}
				else
				{
					//uzivatel neexistuje v seznamu, zanasim ho jako novy
					dictMerge.Add((Guid)userInfo.Guid, (DomainInfoRole.DomainInfoRoleKeys_Role)userInfo.DomainInfoRole.Role);
				}
			}

			// This loop repeats the same highest-role merge over the second list, so the order of
			// the two lists does not change the result.
			foreach (UserInfo userInfo in sourceUserListDomainViewInternal)
			{
				if (dictMerge.ContainsKey((Guid)userInfo.Guid))
				{
					//uzivatel je v seznamu uz.
					DomainInfoRole.DomainInfoRoleKeys_Role role = dictMerge[(Guid)userInfo.Guid];
					if (userInfo.DomainInfoRole.Role > role)
					{
						//token bude vyssi nez ten predchozi, tak ho zanes do seznamu roli
						dictMerge[(Guid)userInfo.Guid] = (DomainInfoRole.DomainInfoRoleKeys_Role)userInfo.DomainInfoRole.Role;
					}
				}
				else
				{
					//uzivatel neexistuje v seznamu, zanasim ho jako novy
					dictMerge.Add((Guid)userInfo.Guid, (DomainInfoRole.DomainInfoRoleKeys_Role)userInfo.DomainInfoRole.Role);
				}
			}

			return dictMerge;
		}

		/// <summary>
		/// ziskava externi skupiny k domene
		/// </summary>
		/// <param name="domainId"></param>
		/// <param name="transactionName"></param>
		/// <param name="auditMessageCtx"></param>
		/// <returns></returns>
		private async Task<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>> GetDomainExternalGroupsAsync_InternalMerged(Guid domainId, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			// These are the same two reads and the same highest-role merge as for users, done over
			// groups.
			List<GroupInfo> sourceGroupListDomainViewExternal = await Store.Store.GetInstance().GetGroupInfoAsync(null, domainId, null, null, null, null, false, true, false, false, transactionName, auditMessageCtx, false);
			List<GroupInfo> sourceGroupListDomainViewInternal = await Store.Store.GetInstance().GetGroupInfoAsync(null, domainId, null, null, null, null, true, true, false, false, transactionName, auditMessageCtx, false);

			Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role> dictMerge = new Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>();

			foreach (GroupInfo groupInfo in sourceGroupListDomainViewExternal)
			{
				// The casts throw when a group has no Guid or no role, as with users.
				if (dictMerge.ContainsKey((Guid)groupInfo.Guid))
				{
					//uzivatel je v seznamu uz.
					DomainInfoRole.DomainInfoRoleKeys_Role role = dictMerge[(Guid)groupInfo.Guid];
					if (groupInfo.DomainInfoRole.Role > role)
					{
						//token bude vyssi nez ten predchozi, tak ho zanes do seznamu roli
						dictMerge[(Guid)groupInfo.Guid] = (DomainInfoRole.DomainInfoRoleKeys_Role)groupInfo.DomainInfoRole.Role;
					}
				}
				else
				{
					//uzivatel neexistuje v seznamu, zanasim ho jako novy
					dictMerge.Add((Guid)groupInfo.Guid, (DomainInfoRole.DomainInfoRoleKeys_Role)groupInfo.DomainInfoRole.Role);
				}
			}

			// The second list is merged the same way, so an existing entry is only ever raised and
			// never lowered.
			foreach (GroupInfo groupInfo in sourceGroupListDomainViewInternal)
			{
				if (dictMerge.ContainsKey((Guid)groupInfo.Guid))
				{
					//uzivatel je v seznamu uz.
					DomainInfoRole.DomainInfoRoleKeys_Role role = dictMerge[(Guid)groupInfo.Guid];
					if (groupInfo.DomainInfoRole.Role > role)
					{
						//token bude vyssi nez ten predchozi, tak ho zanes do seznamu roli
						dictMerge[(Guid)groupInfo.Guid] = (DomainInfoRole.DomainInfoRoleKeys_Role)groupInfo.DomainInfoRole.Role;
					}
				}
				else
				{
					//uzivatel neexistuje v seznamu, zanasim ho jako novy
					dictMerge.Add((Guid)groupInfo.Guid, (DomainInfoRole.DomainInfoRoleKeys_Role)groupInfo.DomainInfoRole.Role);
				}
			}

			return dictMerge;
		}

		/// <summary>
		/// vyhaze z prvni kolekce vsechny polozky, ktere jsou v druhe kolekci a soucasne maji amoc role
		/// </summary>
		/// <param name="inputData"></param>
        void FixDictionatiesWithExternalDomainObjects(Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>> inputData)
		{
			//seznam prvku k vyhozeni
			List<Guid> forRemove = new List<Guid>();

			//pro kazdy prvek z inputData.Item1 udelam kontrolu
			foreach (KeyValuePair<Guid, DomainInfoRole.DomainInfoRoleKeys_Role> kvp in inputData.Item1.Where(x => inputData.Item2.ContainsKey(x.Key)))
			{
				//pokud je domain2InternRole > domain2ExternRole, pak prvek poznacim pro vyhozeni a vyhodim
				if (inputData.Item2[kvp.Key] <= kvp.Value)
				{
					//domain2ExternRole mame jeste prvek smazat
					forRemove.Add(kvp.Key);
				}
                else
                {
                    //je pridelena role externim uzivatelum jako jsou vlastnici, takze ji smazu, protoze interni uzivatele maji prava
                    inputData.Item2.Remove(kvp.Key);
                }
            }

			//procistim povolene prvky
			foreach (Guid forRemoveGuid in forRemove)
			{
				// Entries are removed from Item1 only after the loop, because removing from a
				// Dictionary while enumerating it throws InvalidOperationException. Removing from
				// Item2 inside the loop is allowed, since only Item1 is being enumerated.
				inputData.Item1.Remove(forRemoveGuid);
			}
		}

		#endregion
		public Domain2API_Impl()
		{
			// The configuration is opened once per service instance. With
			// InstanceContextMode.Single this means once per host.
			m_Configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
			try
			{
				// A missing or non-numeric setting throws here, and the catch below wraps it, so
				// the service cannot start without this value.
				m_MaxIntervalBetweenTwoUnauthenticationCalls = uint.Parse(m_Configuration.AppSettings.Settings["Engine.ApiImpl.MaxIntervalBetweenTwoUnauthenticationCalls"].Value);
				m_IsTestWithoutLogicAndDB = false;
				m_TestWithoutLogicAndDB_ThreadSleep = 0;
				if (m_Configuration.AppSettings.Settings["Engine.TestWithoutLogicAndDB"] != null)
				{
					// TryParse leaves the flag false when the value is not a valid boolean.
					Boolean.TryParse(m_Configuration.AppSettings.Settings["Engine.TestWithoutLogicAndDB"].Value, out m_IsTestWithoutLogicAndDB);
					if (m_Configuration.AppSettings.Settings["Engine.TestWithoutLogicAndDB.ThreadSleep"] != null)
					{
						m_TestWithoutLogicAndDB_ThreadSleep = Int32.Parse(m_Configuration.AppSettings.Settings["Engine.TestWithoutLogicAndDB.ThreadSleep"].Value);
					}
				}

				// Minimum thread counts are changed only when both settings are present; a
				// non-integer value aborts start-up.
				if ((m_Configuration.AppSettings.Settings["Engine.MinWorkerThreads"] != null) && (m_Configuration.AppSettings.Settings["Engine.MinCompletitionPortThreads"] != null))
				{
					ThreadPool.SetMinThreads(Int32.Parse(m_Configuration.AppSettings.Settings["Engine.MinWorkerThreads"].Value), Int32.Parse(m_Configuration.AppSettings.Settings["Engine.MinCompletitionPortThreads"].Value));
				}

				// 2 steps domain registration - config
				if (String.IsNullOrEmpty(m_Configuration.AppSettings.Settings["Engine.Domain2StepsRegistration_MessageSubject"].Value))
				{
					Domain2TraceSource.Engine.TraceEvent(TraceEventType.Warning, Thread.CurrentThread.ManagedThreadId, "EngineConfig.Domain2StepsRegistration_MessageSubject is emty");
				}
				if (String.IsNullOrEmpty(m_Configuration.AppSettings.Settings["Engine.Domain2StepsRegistration_MessageType"].Value) || ((m_Configuration.AppSettings.Settings["Engine.Domain2StepsRegistration_MessageType"].Value != "txt") && (m_Configuration.AppSettings.Settings["Engine.Domain2StepsRegistration_MessageType"].Value != "html")))
				{
					Domain2TraceSource.Engine.TraceEvent(TraceEventType.Warning, Thread.CurrentThread.ManagedThreadId, "EngineConfig.Domain2StepsRegistration_MessageType is emty or has bad value, txt is default");
					// The fallback to "txt" changes only the in-memory configuration and is not
					// saved to the file.
					m_Configuration.AppSettings.Settings["Engine.Domain2StepsRegistration_MessageType"].Value = "txt";
				}
				string messageFileName = m_Configuration.AppSettings.Settings["Engine.Domain2StepsRegistration_MessageContentFile"].Value;
				if (String.IsNullOrEmpty(messageFileName))
				{
					Domain2TraceSource.Engine.TraceEvent(TraceEventType.Warning, Thread.CurrentThread.ManagedThreadId, "EngineConfig.Domain2StepsRegistration_MessageContentFile is emty, API methods 2 steps domain registration can throw Exception");
					// A missing file name only logs a warning, which leaves the content null for
					// later registration calls.
					m_Domain2StepsRegistration_MessageContent = null;
				}
				else
				{
					// The template path is relative to the folder of the executing assembly, not
					// to the working directory.
					FileInfo messageFile = new FileInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), messageFileName));
					if (!messageFile.Exists)
					{
						Domain2TraceSource.Engine.TraceEvent(TraceEventType.Warning, Thread.CurrentThread.ManagedThreadId, String.Format("EngineConfig.Domain2StepsRegistration_MessageContentFile doesn't exist: {0}, API methods for reset password via mail link can throw Exception", messageFile.FullName));
					}
					else
					{
						// nacitam obsah souboru
						using (StreamReader reader = new StreamReader(messageFile.FullName))
						{
							m_Domain2StepsRegistration_MessageContent = reader.ReadToEnd();
						}
						// The template must contain "{0}" or "{RegistrationCode}". One of them is
						// enough, and an empty file also fails start-up.
						if (String.IsNullOrEmpty(m_Domain2StepsRegistration_MessageContent) || (!(m_Domain2StepsRegistration_MessageContent.Contains("{0}") || m_Domain2StepsRegistration_MessageContent.Contains("{RegistrationCode}"))))
						{
							throw new DomainException(DomainExceptionType.Unknown, "EngineConfig.Domain2StepsRegistration_MessageContentFile is empty or hasn't '{0}' or '{RegistrationCode}' placeholder");
						}
					}
				}

				m_SmtpConfigSection = SmtpConfigSection.GetConfiguration();

				// kontroluju, zda mam Engine.Test_AdditionalLogging = true
				if (m_Configuration.AppSettings.Settings["Engine.Test_AdditionalLogging"] != null)
				{
					Boolean.TryParse(m_Configuration.AppSettings.Settings["Engine.Test_AdditionalLogging"].Value, out IsTest_AdditionalLogging);
				}

				if (m_Configuration.AppSettings.Settings["Test_LogTRACEDebug"] != null)
				{
					Boolean.TryParse(m_Configuration.AppSettings.Settings["Test_LogTRACEDebug"].Value, out IsTest_LogTRACEDebug);
				}

				InitializeRatingsStore();

				// predikuji, ze bych mohl vystavovat API pro test se skulecne 0 stavovou logikou, ktera se 1:1 kopiruje z DomainStore, ovsem misto logiky zde je jen pas prazdnych metod API
				// ale i kdyby to v nejakych presetech nefungovalo, tak bych mohl udelat return; na zacatku kazde metody a bylo by to o trochu netrpivejsi
				if (!m_IsTestWithoutLogicAndDB)
				{
					// Touching both singletons here makes their start-up errors surface inside
					// this try and fail construction. Test mode skips them so it runs without a
					// database.
					Store.Store.GetInstance();
					AuthProvider.GetInstance();
				}

				Domain2TraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "ERROR Hokus Pokus");
				Domain2TraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "CRITICAL Hokus Pokus");
				Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "INFORMATION Hokus Pokus");
				Domain2TraceSource.Engine.TraceEvent(TraceEventType.Warning, 0, "WARNING Hokus Pokus");
				Domain2TraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "VERBOSE Hokus Pokus");
				Domain2TraceSource.Engine.Flush();
			}
			catch (Exception exception)
			{
				// Every start-up failure comes out as one DomainException, with the cause kept as
				// the inner exception.
				throw new DomainException(DomainExceptionType.Unknown, "Error during Domain2API_Impl init!", exception);
			}
		}
		#endregion

		public async Task<GetGroupInfoResponse> GetGroupInfoAsync(GetGroupInfoRequest getGroupInfo)
		{
			const PermissionDataKeys.PermissionContext permissionCtxGroup = PermissionDataKeys.PermissionContext.Domain2_Group__List | PermissionDataKeys.PermissionContext.Domain2_Global;
            // Groups are listed under the group-list or global permission context, and the
            // callback receives the resolved caller.
            return await EngineExtensions.BaseResponseCreator(getGroupInfo, permissionCtxGroup, async (request, ownerInfoBase, ownerIsAuthUser, auditMessageCtx) =>
               {
				   const string transactionName = Store.DB2_TransactionNames.GetGroupInfo;

				   // kontrola validity vstupu
				   // ..tady je jen kontrola validita BusinessView objektu GetGroupInfoRequest a ne jeho podrizenych BusinessView

				   if (request.GroupSelectGridWhere == null)
						request.GroupSelectGridWhere = new Dictionary<string, string>();
				   // Dictionary.Add throws ArgumentException when the request already carries a
				   // GroupDetail.FullyQualifiedName filter, so such a caller cannot pass that key.
				   if (!ownerIsAuthUser)
						request.GroupSelectGridWhere.Add("GroupDetail.FullyQualifiedName", ownerInfoBase.UserInfoBaseData.FullyQualifiedName + "%");
					request.ErrorLoad();

				   List<GroupInfo> sourceGroupList = await Store.Store.GetInstance().GetGroupInfoAsync(null, null, request.GroupSelectGridWhere, request.GroupSelectGridOrderBy, request.LimitRowFrom, request.LimitRowCount, false, false, true, false, transactionName, auditMessageCtx);
				   if ((sourceGroupList == null) || (sourceGroupList.Count == 0))
				   {
						// When the first read returns nothing, the same filter, order and paging
						// are tried again with the seventh flag set, so an empty result comes back
						// only after both reads are empty.
						sourceGroupList = await Store.Store.GetInstance().GetGroupInfoAsync(null, null, request.GroupSelectGridWhere, request.GroupSelectGridOrderBy, request.LimitRowFrom, request.LimitRowCount, true, false, true, false, transactionName, auditMessageCtx, false);
					}
				   // modifikace objektu pred odeslanim na FE

				   Guid? guidOfCallingUser = ownerInfoBase.OwnerContext_User;

				   return new GetGroupInfoResponse
				   {
						Result__HasValue = true,
						Result__Value = new GetGroupInfoResponsePayload
						{
							GroupInfoSelectGridResult_Rows = sourceGroupList.ConvertAll(groupInfo => this.CreateNewGroupInfoWithOnlyBaseDataAndFakeItToNativeDomainOfCallingUser(groupInfo, null, ownerInfoBase.OwnerContext_Domain)),
							LogicExit = new LogicExit { ExitCode = (ulong)LogicExit.LogicExitCodeKeys.LogicSuccess, ExitMessage = "Show Groups successfully done" }
						},
					};
			   }, true, true, false, false, null);
		}

		public async Task<GetGroupUsersAndGroupsResponse> GetGroupUsersAndGroupsAsync(GetGroupUsersAndGroupsRequest getGroupUsersAndGroups)
		{
			const PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.Domain2_Group__Detail | PermissionDataKeys.PermissionContext.Domain2_Global;
            // The detail permission context is used here. Everything below runs inside the shared
            // response wrapper.
            return await EngineExtensions.BaseResponseCreator(getGroupUsersAndGroups, permissionCtx, async (req, ownerInfoBase, ownerIsAuthUser, auditMessageCtx) =>
                                                                 {
                                                                     const string transactionName = Store.DB2_TransactionNames.GetGroupUsersAndGroups;

                                                                     // kontrola validity vstupu
                                                                     // ..tady je jen kontrola validita BusinessView objektu GetGroupUsersAndGroupsRequest a ne jeho podrizenych BusinessView
                                                                     req.ErrorLoad();

                                                                     // ------------------------------
                                                                     // GetGroupInfo - START
                                                                     // ------------------------------

                                                                     // group 
                                                                     List<GroupInfo> sourceGroupList = await Store.Store.GetInstance().GetGroupInfoAsync(req.GroupInfo_Guid, null, null, null, null, null, false, false, true, false, transactionName, auditMessageCtx);
                                                                     // kontrola validni odpovedi
                                                                     if ((sourceGroupList == null) || (sourceGroupList.Count == 0))
                                                                     {
                                                                         // A missing group and one the caller may not read
                                                                         // give the same error.
                                                                         throw new DomainException(DomainExceptionType.TargetObjectNotFound, "Group <" + req.GroupInfo_Guid + "> doesn't exist (or GetGroupInfo permission denied)");
                                                                     }
                                                                     if (sourceGroupList.Count > 1)
                                                                     {
                                                                         // More than one row for a single Guid is reported as
                                                                         // a data-layer inconsistency, not as not-found.
                                                                         throw new DomainException(DomainExceptionType.DataIncosistencyInDatalayer, "Group <" + req.GroupInfo_Guid + "> exist more times");
                                                                     }
                                                                     // nastavim hodnotu Externi znamena, zda skupina patri domene volajiciho uzivatele nebo ne
                                                                     sourceGroupList[0].Extern = ownerInfoBase.OwnerContext_Domain != sourceGroupList[0].OwnerContext_Domain;

                                                                     // ------------------------------
                                                                     // GetGroupUsersAndGroups
                                                                     // ------------------------------

                                                                     // Pripravim si pro skupinu nove Domain na FE - cimz se odstrani zvazne veci a vlastni konstruktor zajisti mapovani
                                                                     // a nastavim skupine referenci na domenu na FE (ktera v DB neexistuje - zde se "hackuje" prpraveni na FE)
                                                                     GroupInfo groupInfoOnFE = this.CreateNewGroupInfoWithOnlyBaseDataAndFakeItToNativeDomainOfCallingUser(sourceGroupList[0], sourceGroupList[0].DomainInfoRole == null ? null : sourceGroupList[0].DomainInfoRole.Role, ownerInfoBase.OwnerContext_Domain);
                                                                     groupInfoOnFE.DomainInfoRole_Add = sourceGroupList[0].DomainInfoRole_Add;
                                                                     groupInfoOnFE.DomainInfoRole_Remove = sourceGroupList[0].DomainInfoRole_Remove;

                                                                     // ------------------------------
                                                                     // GetGroupMembersAndGroupsAsync
                                                                     // ------------------------------
                                                                     // nacitani se uzivatelu, je vsude stejne logika:
                                                                     // - uzivatel z nativni domeny volajiciho uzivatele - mel by dostat v kazde prstni iteraci nebo jsem globalni admin 
                                                                     // - jeste se doplni custom ucastnici z jinych domen, kteri maji explicitni prava (a to je ten forech jednotlivych domen)
                                                                     // - vse s oprvaleni se spoji do jednoho seznamu
                                                                     // - seznam se prochazi a budou se selektovat role 

                                                                     Guid? domainOfCallingUser = ownerInfoBase.OwnerContext_Domain;
                                                                     // vsichni ucastnici ve skupine (z jinych domen nez je domena skupiny a domena volajiciho uzivatele)
                                                                     List<UserInfoBase> foreignDomainUserInfoBaseSimpleList = await Store.Store.GetInstance().GetGroupUserInfoBaseListAsync(req.GroupInfo_Guid, false, true, false, transactionName, auditMessageCtx);

                                                                     // skupina ma rozpracovany seznam prav a uzivatelu, vyloucim skupiny a uzivatele
                                                                     Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role> groupDomainExternalRole = await GetDomainExternalUsersAsync_InternalMerged(domainOfCallingUser ?? Guid.Empty, transactionName, auditMessageCtx);
                                                                     // pokud prvek ze skupiny je v prvcich s prekryvajicimi se idecka a role volajiiciho uzivatele v domene je vyssi, pak tento prvek smazu 
                                                                     FixDictionatiesWithExternalDomainObjects(new Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>(groupDomainExternalRole, sourceGroupList[0].DomainInfoRole_Add));

                                                                     // vlastnici skupny z foreign domen = z jinych nez je vlastnik skupiny
                                                                     Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role> groupDomainExternalUserRole = await GetDomainExternalUsersAsync_InternalMerged(sourceGroupList[0].OwnerContext_Domain ?? Guid.Empty, transactionName, auditMessageCtx);
                                                                     // u seznamu prezentovanych uzivatelu
                                                                     // pokud prvek ze skupiny je v prvcich s prekryvajicimi se idecka a role volajiiciho uzivatele v domene je vyssi, pak tento prvek smazu 
                                                                     FixDictionatiesWithExternalDomainObjects(new Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>(groupDomainExternalUserRole, sourceGroupList[0].DomainInfoRole_Remove));
                                                                     //smaze ostatni neznamy externi uzivatele, nemelo by se stat, ze se neco z teto kolekce bude mazat, pokud se nazen ma tech roli, ale  uvedu to z jistotu
                                                                     foreignDomainUserInfoBaseSimpleList = foreignDomainUserInfoBaseSimpleList.Where(x => x.DomainInfoRole == null || !groupDomainExternalRole.ContainsKey((Guid)x.Guid)).ToList();

                                                                     // skupina ma rozpracovany seznam prav a skupin, vyloucim skupiny a uzivatele
                                                                     Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role> groupDomainExternalGroup = await GetDomainExternalGroupsAsync_InternalMerged(domainOfCallingUser ?? Guid.Empty, transactionName, auditMessageCtx);
                                                                     // pokud prvek ze skupiny je v prvcich s prekryvajicimi se idecka a role volajiiciho uzivatele v domene je vyssi, pak tento prvek smazu 
                                                                     FixDictionatiesWithExternalDomainObjects(new Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>(groupDomainExternalGroup, sourceGroupList[0].DomainInfoRole_Add));

                                                                     // vlastnici skupny z foreign domen = z jinych nez je vlastnik skupiny
                                                                     Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role> groupDomainExternalGroupRole = await GetDomainExternalGroupsAsync_InternalMerged(sourceGroupList[0].OwnerContext_Domain ?? Guid.Empty, transactionName, auditMessageCtx);
                                                                     // u seznamu prezentovanych uzivatelu
                                                                     // pokud prvek ze skupiny je v prvcich s prekryvajicimi se idecka a role volajiiciho uzivatele v domene je vyssi, pak tento prvek smazu 
                                                                     FixDictionatiesWithExternalDomainObjects(new Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>(groupDomainExternalGroupRole, sourceGroupList[0].DomainInfoRole_Remove));
                                                                     //smaze ostatni neznamy externi uzivatele, nemelo by se stat, ze se neco z teto kolekce bude mazat, pokud se nazen ma tech roli, ale  uvedu to z jistotu
                                                                     sourceGroupList[0].GroupInfoBaseSimpleList_Realy = sourceGroupList[0].GroupInfoBaseSimpleList_Realy.Where(x => x.DomainInfoRole == null || !groupDomainExternalGroupRole.ContainsKey((Guid)x.Guid)).ToList();

                                                                     // vsichni ucastnici ve skuipne AND nativni domene volajiciho uzivatele - kdo je parrent skupiny je vzdy rozhodujici
                                                                     List<UserInfoBase> nativeDomainUserInfoBaseSimpleList = await Store.Store.GetInstance().GetGroupUserInfoBaseListAsync(req.GroupInfo_Guid, true, true, false, transactionName, auditMessageCtx);
                                                                     // Every internal user gets the caller's own domain
                                                                     // role, not a role read for that user.
                                                                     DomainInfoRole.DomainInfoRoleKeys_Role? nativeDomainUserInfoRoleInDomainOfCallingUser = ownerInfoBase.DomainInfoRole.Role;


                                                                     var response = new GetGroupUsersAndGroupsResponse
                                                                     {
                                                                         Result__HasValue = true,
                                                                         Result__Value = new GetGroupUsersAndGroupsResponsePayload
                                                                         {
                                                                             GroupInfo = groupInfoOnFE,
                                                                             UserInfoBaseList_External = foreignDomainUserInfoBaseSimpleList.ConvertAll(userInfo => this.CreateNewUserBaseInfoWithOnlyBaseDataAndFakeItToNativeDomainOfCallingUser(userInfo, null, null)),
                                                                             UserInfoBaseList_Internal = nativeDomainUserInfoBaseSimpleList.ConvertAll(userInfo => this.CreateNewUserBaseInfoWithOnlyBaseDataAndFakeItToNativeDomainOfCallingUser(userInfo, nativeDomainUserInfoRoleInDomainOfCallingUser, null)), // pokud se bude pouzivat tato metoda jinde, tak bud tato vlastnos brat z DB nebo to neposialt na FE !
                                                                             ParrentGroupInfoBaseSimpleList = sourceGroupList[0].GroupInfoBaseSimpleList_Realy.ConvertAll(groupInfo => new GroupInfo
                                                                             {
                                                                                 GroupDetail = groupInfo.GroupDetail,
                                                                                 Guid = groupInfo.Guid,
                                                                                 DomainInfoRole = groupInfo.DomainInfoRole == null
                                                                                     ? null
                                                                                     : new DomainInfoRole { Role = groupInfo.DomainInfoRole.Role, Guid = ownerInfoBase.OwnerContext_Domain, DomainInfo = new DomainInfoDetail { Guid = ownerInfoBase.OwnerContext_Domain } }
                                                                             }).OrderBy(x => x.GroupDetail.FullyQualifiedName).ToList(),
                                                                             ChildGroupInfoBaseSimpleList = sourceGroupList[0].GroupInfoBaseSimpleList_Ref.ConvertAll(groupInfo => new GroupInfo
                                                                             {
                                                                                 GroupDetail = groupInfo.GroupDetail,
                                                                                 Guid = groupInfo.Guid,
                                                                                 DomainInfoRole = groupInfo.DomainInfoRole == null
                                                                                     ? null
                                                                                     : new DomainInfoRole { Role = groupInfo.DomainInfoRole.Role, Guid = ownerInfoBase.OwnerContext_Domain, DomainInfo = new DomainInfoDetail { Guid = ownerInfoBase.OwnerContext_Domain } }
                                                                             }).OrderBy(x => x.GroupDetail.FullyQualifiedName).ToList(),
                                                                             LogicExit = new LogicExit { ExitCode = (ulong)LogicExit.LogicExitCodeKeys.LogicSuccess, ExitMessage = "Show Group Users and Groups successfully done" }
                                                                         }
                                                                     };

                                                                     // ------------------------------
                                                                     // vne domeny jsou externi role, v rozsireni musi videt i ty co maji internelni prava a i ty s externi
                                                                     // ------------------------------
                                                                     // role uzivatela s externim pravem v jine domene nez je volajici uzivatel
                                                                     if (response.Result__Value.GroupInfo.DomainInfoRole_Remove != null)
                                                                     {
                                                                         // Each key keeps its own role unless the merged
                                                                         // owner-domain group dictionary has one for it, in
                                                                         // which case that role replaces it. For example
                                                                         // {A:1} with merged {A:4} becomes {A:4}.
                                                                         response.Result__Value.GroupInfo.DomainInfoRole_Remove = response.Result__Value.GroupInfo.DomainInfoRole_Remove.ToDictionary<KeyValuePair<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, Guid, DomainInfoRole.DomainInfoRoleKeys_Role>(entry => entry.Key, entry => (groupDomainExternalGroupRole.ContainsKey(entry.Key)) ? groupDomainExternalGroupRole[entry.Key] : entry.Value);
                                                                     }
                                                                     if (response.Result__Value.GroupInfo.DomainInfoRole_Add != null)
                                                                     {
                                                                         // The same replacement uses the caller-domain group
                                                                         // dictionary for the Add side.
                                                                         response.Result__Value.GroupInfo.DomainInfoRole_Add = response.Result__Value.GroupInfo.DomainInfoRole_Add.ToDictionary<KeyValuePair<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, Guid, DomainInfoRole.DomainInfoRoleKeys_Role>(entry => entry.Key, entry => (groupDomainExternalGroup.ContainsKey(entry.Key)) ? groupDomainExternalGroup[entry.Key] : entry.Value);
                                                                     }

                                                                     return response;
                                                                 }, true, true, false, false, null);
		}
	}
}
