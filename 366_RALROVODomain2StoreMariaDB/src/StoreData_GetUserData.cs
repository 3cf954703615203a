/*
 * Reads user data for the MariaDB store from cached tables instead of sending SQL directly.
 * GetUserParentGroupsAsync lists the groups a user belongs to, with the time each link was
 * created. GetUserMetadataInfoAsync gathers a user's metadata grouped by application. Both methods
 * wrap their work in a statistics scope and a Start/Stop timer pair keyed by the same string. Both
 * pass a DomainException through and turn a MySqlException into a DomainException of type
 * UNKNOWN_ERROR.
 */
using RALROVO.Domain2.Shared.DataModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using System.Text.RegularExpressions;
using RALROVO.Domain2.Store.MariaDB.Extensions;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using MySql.Data.MySqlClient;

namespace RALROVO.Domain2.Store.MariaDB
{
  internal partial class StoreData
  {
    public async Task<List<Tuple<Guid, DateTime?>>> GetUserParentGroupsAsync(Guid userGuid, string transactionName, AuditMessageCtx auditMessageCtx)
    {
	    using (new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetUserParentGroups", auditMessageCtx))
	    {
		    TimePerformanceVer2.GetInstance.Start(
			    parent: auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId,
			    key: "StoreMariaDB.GetUserParentGroups");	    
		    try
		    {
			    List<Tuple<Guid, DateTime?>> result = new List<Tuple<Guid, DateTime?>>();
				
			    // The predicate keeps only rows whose User equals userGuid, so a user in no group
			    // yields an empty list rather than null.
			    List<TableData_TUserGroup> data = await m_Table_TUserGroup.GetData_TryGetTransaction(transactionName, auditMessageCtx, (x) => { return x.User == userGuid; });
			    foreach (TableData_TUserGroup record in data)
			    {
				    // Each tuple is (group Guid, RelationCreated), and the time part may be null.
				    result.Add(new Tuple<Guid, DateTime?>(record.Group, record.RelationCreated));
			    }
				
			    return result;
		    }
		    catch (DomainException ex)
		    {
			    throw ex;
		    }
		    catch (MySqlException ex)
		    {
			    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
		    }
		    finally
		    {
			    // Stop runs in finally with the same key as Start, so the timer is closed on
			    // success and on every exception.
			    TimePerformanceVer2.GetInstance.Stop(
				    parent: auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId,
				    key: "StoreMariaDB.GetUserParentGroups");
		    }
	    }
    }

    public async Task<List<UserMetadataInfo>> GetUserMetadataInfoAsync(Guid userGuid, uint? appId, string transactionName, AuditMessageCtx auditMessageCtx)
    {
	    using (new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetUserMetadataInfo", auditMessageCtx))
	    {
		    TimePerformanceVer2.GetInstance.Start(
			    parent: auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId,
			    key: "StoreMariaDB.GetUserMetadataInfo");	    
		    try
		    {
			    Dictionary<uint, Tuple<ApplicationInfo, List<UserMetadataInfoData>>> metadata = new Dictionary<uint, Tuple<ApplicationInfo, List<UserMetadataInfoData>>>();

			    // When appId is null, the second clause is always true and rows for every
			    // application are kept; with appId = 5, only rows whose Id equals 5 remain.
			    List<TableData_VMetadata> data = await m_Table_VMetadata.GetData_TryGetTransaction(transactionName, auditMessageCtx, (x) => { return x.User == userGuid && (appId != null ? x.Id == appId : true); });
			    // Guid.Empty means the domain is not yet set; if no row matches, it stays empty
			    // and the result list is empty too.
			    Guid domain = Guid.Empty;
			    foreach (TableData_VMetadata record in data)
			    {
				    ApplicationInfo appInfo = new ApplicationInfo()
				    {
					    Id = record.Id,
					    Name = record.Name
				    };
				    UserMetadataInfoData userMetadata = new UserMetadataInfoData()
				    {
					    Guid = record.Guid,
					    Key = record.Key,
					    Value = record.Value
				    };
				    // Only the first record's Domain is kept, and it is copied into every result
				    // entry.
				    if (domain == Guid.Empty)
				    {
					    domain = record.Domain;
				    }

				    // Rows are grouped by application Id, and Id must have a value for this key.
				    // The first row of an Id stores its ApplicationInfo, and later rows only add
				    // metadata. For example, rows (app 1, k1), (app 2, k2), (app 1, k3) give two
				    // buckets: app 1 with k1 and k3, and app 2 with k2.
				    if (!metadata.ContainsKey(appInfo.Id.Value))
				    {
					    metadata.Add(appInfo.Id.Value, new Tuple<ApplicationInfo, List<UserMetadataInfoData>>(appInfo, new List<UserMetadataInfoData>()));
				    }
				    metadata[appInfo.Id.Value].Item2.Add(userMetadata);
			    }
				
			    // One UserMetadataInfo is produced per application bucket, all owned by userGuid
			    // and the single domain found above.
			    List<UserMetadataInfo> result = new List<UserMetadataInfo>(metadata.Count);
			    foreach (KeyValuePair<uint, Tuple<ApplicationInfo, List<UserMetadataInfoData>>> metadataInfo in metadata)
			    {
				    result.Add(new UserMetadataInfo()
				    {
					    OwnerContext_Domain = domain,
					    OwnerContext_User = userGuid,
					    ApplicationInfo = metadataInfo.Value.Item1,
					    Metadata = metadataInfo.Value.Item2
				    });
			    }
			    return result;
		    }
		    catch (DomainException ex)
		    {
			    throw ex;
		    }
		    catch (MySqlException ex)
		    {
			    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
		    }
		    finally
		    {
			    TimePerformanceVer2.GetInstance.Stop(
				    parent: auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId,
				    key: "StoreMariaDB.GetUserMetadataInfo");
		    }
	    }
    }
  }
}
