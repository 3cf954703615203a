/*
 * Validates user metadata requests and forwards them to the data store obtained from
 * StoreProvider; each metadata item is identified by a Key and an OwnerUserGuid. Add and Update
 * check owners and key clashes before writing. Upsert copies the Guid of an already stored item
 * with the same Key and owner onto each incoming item before forwarding. Get and Delete pass
 * straight through. Key clashes are found by the private GetUserMetadataInfoDataByKeys, which
 * queries by keys alone. Add and Get wrap non-domain exceptions as UNKNOWN_ERROR, while Upsert,
 * Update and Delete let exceptions pass unchanged.
 */
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Shared.Exception;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store
{
    /// <summary>
    /// User metadata operations exposed by Store. Every method takes an authorization filter plus
    /// the optional transaction name and audit context, which Store hands to its statistics
    /// operator and to the data store.
    /// </summary>
    public interface IClientsOperators
    {
        /// <summary>
        /// Add User Metadata Infos
        /// </summary>
        /// <param name="repeatedKeysAllowed">Indicates if repeated values are allowed. Controls what happens if an added or updated key already exists for the user. </param>
        /// <returns></returns>
        Task<List<UserMetadataInfoData>> AddUserMetadataInfoAsync(List<UserMetadataInfoData> metadataList, bool repeatedKeysAllowed, Shared.Authorization.IAuthorizationFilter authorization, string transactionName = null, Shared.Audit.AuditMessageCtx auditMessageCtx = null);

        /// <summary>
        ///  Get User Metadata Infos Async
        /// </summary>
        Task<List<UserMetadataInfoData>> GetUserMetadataInfoAsync(Guid? guid, Guid ownerUserGuid, List<string> keys, string orderBy, bool orderDesc, Shared.Authorization.IAuthorizationFilter authorization, string continuationContextStr, long pageSize = 10000, string transactionName = null, Shared.Audit.AuditMessageCtx auditMessageCtx = null);



        /// <summary>
        /// How it works:
        ///  Obtain user metadata infos list from database
        ///  For each item in list:
        ///     assign its guid
        ///     If metadata info key already exists, then substitute by new with existing guid
        /// </summary>
        /// <param name="metadataList"></param>
        /// <param name="authorization"></param>
        /// <param name="transactionName"></param>
        /// <param name="auditMessageCtx"></param>
        /// <returns></returns>
        Task<UserMetadataInfoData[]> UpsertUserMetadataInfoDataAsync(List<UserMetadataInfoData> metadataList, Shared.Authorization.IAuthorizationFilter authorization, string transactionName = null, Shared.Audit.AuditMessageCtx auditMessageCtx = null);

        /// <summary>
        /// How it works in comparison with UpsertUserMetadataInfoDataAsync:
        ///  It updates
        ///    Metadatas with existing key
        ///  else
        ///    It Creates
        /// </summary>
        /// <param name="metadataList"></param>
        /// <param name="authorization"></param>
        /// <param name="transactionName"></param>
        /// <param name="auditMessageCtx"></param>
        /// <returns></returns>
        Task<List<UserMetadataInfoData>> UpdateUserMetadataInfoDataAsync(List<UserMetadataInfoData> metadataList, Shared.Authorization.IAuthorizationFilter authorization, bool repeatedKeysAllowed = false, string transactionName = null, Shared.Audit.AuditMessageCtx auditMessageCtx = null);

        /// <summary>
        /// Removes the listed keys of a single owner user; the returned list comes from the data
        /// store unchanged.
        /// </summary>
        Task<List<UserMetadataInfoData>> DeleteUserMetadataInfoDataAsync(Guid ownerUserGuid, List<string> metadataKeys, Shared.Authorization.IAuthorizationFilter authorization, string transactionName = null, Shared.Audit.AuditMessageCtx auditMessageCtx = null);
    }

    public partial class Store : IClientsOperators
    {
        /// <summary>
        /// Rejects the request before any write in these cases: the list is null, an item has no
        /// owner, an owner is not stored, or a key already exists while repeats are not allowed.
        /// Otherwise the whole list is added in one data-store call.
        /// </summary>
        public async Task<List<UserMetadataInfoData>> AddUserMetadataInfoAsync(List<UserMetadataInfoData> umList, bool repeatedKeysAllowed, Shared.Authorization.IAuthorizationFilter authorization, string transactionName = null, Shared.Audit.AuditMessageCtx auditMessageCtx = null)
        {
            using (StoreStatisticsOperator storeStatisticsOperator = new StoreStatisticsOperator(transactionName, nameof(AddUserMetadataInfoAsync), auditMessageCtx))
            {
                // The timing scope is disposed when the try statement ends, so it stops on both
                // success and failure.
                using (Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.AddUserMetadataInfoAsync"))
                    try
                    {
                        if (umList == null)
                            throw new DomainException(DomainExceptionType.ParameterReferencedIsNull, $"The parameter umList cannot be null");

                        // The set holds distinct owners, so the existence check compares like with
                        // like. Items for owners A, A and B give {A, B}, and the store must return
                        // exactly two user entries. Null owners are skipped here and rejected just
                        // below.
                        var ownerUserGuids = new HashSet<Guid>(umList.Where(x => x.OwnerUserGuid != null).Select(x => x.OwnerUserGuid.Value));

                        // Check OwnerUser Guids not null
                        if (umList.Any(x => x.OwnerUserGuid == null))
                            throw new DomainException(DomainExceptionType.ParameterReferencedIsNull, $"OwnerUserGuid items in umList cannot be null");

                        // Check All OwnerUserGuids exist in Db
                        if (ownerUserGuids.Any() == true)
                            if ((await StoreProvider.GetProvider().GetStore().GetStored_UserInfoBases(new HashSet<Guid>(ownerUserGuids), transactionName, auditMessageCtx, getBaseInfoOnly: true)).Keys.Count() != ownerUserGuids.Count())
                                throw new DomainException(DomainExceptionType.ParameterReferencedIsNull, $"All OwnerUserGuids items in umList must exist in the store. Some of them don't exist");

                        // Keys are looked up across the whole store, not per owner, and with no
                        // authorization filter.
                        var existingKeys = await GetUserMetadataInfoDataByKeys(umList.Select(x => x.Key).ToList(), null, transactionName, auditMessageCtx, getPropertiesInfo: false);

                        // Any stored item carrying one of the keys blocks the add, even one owned
                        // by another user: adding key k1 for A fails when only B has k1. The
                        // message lists the clashing keys once per stored item.
                        if (existingKeys.Any() && repeatedKeysAllowed == false)
                            throw new DomainException(DomainExceptionType.NonVitalException, $"UserMetadataInfoData keys repeated. Key values {String.Join(",", existingKeys.Select(x => x.Key).ToList())} are repeated, not allowed.");


                        return await StoreProvider.GetProvider().GetStore().AddUserMetadataInfoDataAsync(umList, authorization, transactionName, auditMessageCtx);
                    }
                    catch (Shared.Exception.DomainException ex)
                    {
                        throw ex;
                    }
                    catch (Exception ex)
                    {
                        throw new Shared.Exception.DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
                    }
            }
        }

        public async Task<List<UserMetadataInfoData>> GetUserMetadataInfoAsync(Guid? guid, Guid ownerUserGuid, List<string> keys, string orderBy, bool orderDesc, Shared.Authorization.IAuthorizationFilter authorization, string continuationContextStr, long pageSize, string transactionName = null, Shared.Audit.AuditMessageCtx auditMessageCtx = null)
        {
            using (StoreStatisticsOperator storeStatisticsOperator = new StoreStatisticsOperator(transactionName, nameof(GetUserMetadataInfoAsync), auditMessageCtx))
            {
                using (Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetUserMetadataInfo"))
                try
                {
                    // Continuation string and page size are passed on unchanged; only the items in
                    // the result's Context reach the caller.
                    Shared.Pagination.IPaginationSearch paginationResult = await StoreProvider.GetProvider().GetStore().GetUserMetadataInfoDataAsync(
                        guid, 
                        ownerUserGuid,
                        keys, 
                        orderBy, 
                        orderDesc, 
                        authorization,
                        continuationContextStr, 
                        pageSize, 
                        transactionName, 
                        auditMessageCtx
                    );
                    // The as cast yields null rather than throwing if Context holds another type.
                    return paginationResult.Context as List<UserMetadataInfoData>;
                }
                catch (Shared.Exception.DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new Shared.Exception.DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
                }

            }
        }

        /// <summary>
        /// Has no try/catch or timing scope, so exceptions reach the caller unwrapped. The caller's
        /// items are modified in place before being forwarded.
        /// </summary>
        public async Task<UserMetadataInfoData[]> UpsertUserMetadataInfoDataAsync(List<UserMetadataInfoData> metadataList, Shared.Authorization.IAuthorizationFilter authorization, string transactionName = null, Shared.Audit.AuditMessageCtx auditMessageCtx = null)
        {
            using (StoreStatisticsOperator storeStatisticsOperator = new StoreStatisticsOperator(transactionName, nameof(UpsertUserMetadataInfoDataAsync), auditMessageCtx))
            {
                if (metadataList == null)
                    throw new DomainException(DomainExceptionType.ParameterReferencedIsNull, $"{nameof(metadataList)} cannot be null");

                // The key lookup spans all owners; only a matching key of the same owner supplies
                // its Guid.
                var existingKeys = await GetUserMetadataInfoDataByKeys(metadataList.Select(x => x.Key).ToList(), null, transactionName, auditMessageCtx, getPropertiesInfo: false);

                // Replace repeated by existing metadata info 
                metadataList.ForEach(x => {
                    // Take a stored item (k1, A, G1): an incoming (k1, A) takes Guid G1, while an
                    // incoming (k1, B) keeps whatever Guid it carried. If several stored items
                    // share key and owner, the first one returned wins.
                    var existingKey = existingKeys.FirstOrDefault(y => y.Key == x.Key && y.OwnerUserGuid == x.OwnerUserGuid);
                    if (existingKey != null)
                    {
                        x.Guid = existingKey.Guid;
                    }
                });

                // The provider's upsert returns an array, unlike the lists returned by the other
                // writes.
                return await StoreProvider.GetProvider().GetStore().UpsertUserMetadataInfoDataAsync(metadataList, authorization, transactionName, auditMessageCtx);
            }
        }

        /// <summary>
        /// Owners must be non-null but are not looked up in the store here. When
        /// repeatedKeysAllowed is true, the key lookup is skipped and the list is forwarded
        /// directly.
        /// </summary>
        public async Task<List<UserMetadataInfoData>> UpdateUserMetadataInfoDataAsync(List<UserMetadataInfoData> metadataList, Shared.Authorization.IAuthorizationFilter authorization, bool repeatedKeysAllowed = false, string transactionName = null, Shared.Audit.AuditMessageCtx auditMessageCtx = null)
        {
            using (StoreStatisticsOperator storeStatisticsOperator = new StoreStatisticsOperator(transactionName, nameof(UpdateUserMetadataInfoDataAsync), auditMessageCtx))
            {
                if (metadataList == null)
                    throw new DomainException(DomainExceptionType.ParameterReferencedIsNull, $"{nameof(metadataList)} cannot be null");

                // A single item with a null owner rejects the whole list before any store access.
                if (metadataList.Any(x => x.OwnerUserGuid == null))
                    throw new DomainException(DomainExceptionType.ParameterReferencedIsNull, $"There has been a metadata info item with OwnerUserGuid null");

                var ownerUserGuids = new HashSet<Guid>(metadataList.Select(x => x.OwnerUserGuid.Value));

                if ((repeatedKeysAllowed == false))
                {
                    // Same store-wide key lookup as in Add, without an authorization filter.
                    var existingKeys = await GetUserMetadataInfoDataByKeys(metadataList.Select(x => x.Key).ToList(), null, transactionName, auditMessageCtx, getPropertiesInfo: false);

                    // Remove keys from ownerUserGuids that already exist with the same owneruser
                    existingKeys = existingKeys.Where(x => !metadataList.Any(m => m.Key == x.Key && m.OwnerUserGuid == x.OwnerUserGuid)).ToList();

                    // What remains after the filter is the same key held by some other owner.
                    // Updating (k1, A) when the store has (k1, A) and (k1, B) leaves (k1, B), so
                    // the call fails naming k1. Updating (k2, A) when only A has k2 passes.
                    if (existingKeys.Any() && repeatedKeysAllowed == false)
                        throw new DomainException(DomainExceptionType.NonVitalException, $"UserMetadataInfoData keys repeated. Key values {String.Join(",", existingKeys.Select(x => x.Key).ToList())} are repeated, not allowed.");
                }

                return await StoreProvider.GetProvider().GetStore().UpdateUserMetadataInfoDataAsync(metadataList, authorization, transactionName, auditMessageCtx);
            }
        }

        /// <summary>
        /// No validation, statistics or exception wrapping; the data-store task is returned without
        /// awaiting it.
        /// </summary>
        public Task<List<UserMetadataInfoData>> DeleteUserMetadataInfoDataAsync(Guid ownerUserGuid, List<string> metadataKeys, Shared.Authorization.IAuthorizationFilter authorization, string transactionName = null, Shared.Audit.AuditMessageCtx auditMessageCtx = null)
        {
            return StoreProvider.GetProvider().GetStore().DeleteUserMetadataInfoDataAsync(ownerUserGuid, metadataKeys, authorization, transactionName, auditMessageCtx);
        }



        /// <summary>
        /// Get User Metadata Data for a list of keys that match existing ones in store
        /// </summary>
        /// <param name="keys"></param>
        /// <param name="authorization"></param>
        /// <param name="transactionName"></param>
        /// <param name="auditMessageCtx"></param>
        /// <param name="getPropertiesInfo"></param>
        /// <returns></returns>
        private async Task<List<UserMetadataInfoData>> GetUserMetadataInfoDataByKeys(List<string> keys, Shared.Authorization.IAuthorizationFilter authorization, string transactionName = null, Shared.Audit.AuditMessageCtx auditMessageCtx = null, bool getPropertiesInfo = false)
        {
            // Passes default(Guid) as the owner, with no ordering, no continuation and a page size
            // of 10000. It reads only the result's Context, through an as cast.
            return (await StoreProvider.GetProvider().GetStore().GetUserMetadataInfoDataAsync(guid: null, default(Guid), keys, null, false, authorization, continuationContextStr: null , 10000, transactionName, auditMessageCtx)).Context as List<UserMetadataInfoData>;
        }

       
    }
}
