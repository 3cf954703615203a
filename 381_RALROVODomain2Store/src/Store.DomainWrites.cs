/*
 * Performs the write side of the store for domains, contacts, contact data and addresses: updates,
 * inserts and domain deletion. Every public method runs inside a StoreStatisticsOperator scope.
 * Validation rules run first, under the caller's transaction name. If the caller has no active
 * transaction, the method opens its own under a unique name, writes an audit message and the
 * provider-store change inside it, and commits or rolls back only that local transaction. Updates,
 * contact and address inserts and contact-data inserts raise ChangeController.DomainChanged.
 * Domain deletion raises DomainRemoved. Any failure leaves as a DomainException, either the
 * original one or a wrapped UserDataOperationFailed.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Store.Cache;
using RALROVO.Domain2.Store.Changes;
using RALROVO.Domain2.Store.Rules;
using RALROVO.Domain2.Shared.Audit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Exception;


namespace RALROVO.Domain2.Store
{
    public partial class Store
    {

		#region UpdateDomainInfoDetailAsync
		/// <summary> Update data in domain
		/// </summary>
		/// <exception cref="Domain2.Shared.Exceptions.DomainException"></exception>
		public async Task UpdateDomainInfoDetailAsync(DomainInfoDetail domainInfoDetail, List<DomainInfoDetail.DomainInfoDetailKeys> keysToUpdate, string transactionName, AuditMessageCtx auditMessageCtx)
		{

			// The statistics scope gets the caller's transaction name because it is created before
			// any local name exists. It is disposed when the block exits, including by an
			// exception.
			using(new Domain2.Store.Store.StoreStatisticsOperator(transactionName, nameof(this.UpdateDomainInfoDetail)))
			{

				// This outer try sets the error contract: DomainExceptions pass through as they
				// are, and everything else is wrapped as UserDataOperationFailed.
				try
				{
					// Here the null-Guid check comes before the keys check, so a null Guid throws
					// even when there is nothing to update. The other update methods check the
					// keys first.
					if (domainInfoDetail.Guid == null)
					{
						// hash table does not allow null key as guid, we will throw exception when the guid is null
						throw new RALROVO.Domain2.Shared.Exception.DomainException(RALROVO.Domain2.Shared.Exception.DomainExceptionType.UserDataOperationFailed, "Guid can't be null on UPDATE");
					}
					// With null or empty keys the call is a no-op: no audit entry, no write, no
					// cache clear and no change event.
					if (keysToUpdate != null && keysToUpdate.Count > 0)
					{
						
						// Name rules run only when Name is among the keys. They run before any
						// local transaction starts, using the caller's transaction name as given.
						if (keysToUpdate.Contains(DomainInfoDetail.DomainInfoDetailKeys.Name))
						{

							// Checking if name follows RALROVO Domain's definition
							StoreRules.CheckDomainNameLetters(domainInfoDetail);
							
							
							// Checking if name folows our uniqueness defition based on RALROVO store definition
							await StoreRules.CheckDomainNameUniqueness(domainInfoDetail, transactionName, auditMessageCtx);

						}

						// A caller that already holds a named transaction keeps ownership of it.
						// This method then only joins it and never commits or rolls it back.
						bool localTransaction = !IsTransactionSet(transactionName);

						if (localTransaction)
						{
							// The method name plus a fresh Guid keeps local transaction names
							// unique across concurrent calls.
							transactionName = "UpdateDomainInfoDetailAsync_" + Guid.NewGuid().ToString();
							StartTransaction(transactionName);
						}

						try
						{
							// The stored domain is read and audited before the provider write, so
							// the audit entry gets both the new data and the version as it was
							// before this change.
							await StoreRules.InsertAuditDataMessageAsync(
								auditMessageCtx, "Domain updated", transactionName,
								null, domainInfoDetail,
								(await GetDomainInfoDetailAsync(domainInfoDetail.Guid, null, null, null, null, transactionName, auditMessageCtx)));

							await StoreProvider.GetProvider().GetStore().UpdateDomainInfoDetailAsync(domainInfoDetail, keysToUpdate, transactionName, null).ConfigureAwait(false);
							// The cached copy is dropped after the write so later reads reload it
							// from the store rather than serve stale data.
							m_DomainCache.ClearCachedItem(domainInfoDetail);
							// The cast cannot fail here because a null Guid was rejected at the
							// top of the method.
							ChangeController.Instance.DomainChanged((Guid)domainInfoDetail.Guid);

							// The commit happens only after the write, the cache clear and the
							// change event have all succeeded.
							if (localTransaction)
							{
								CommitTransaction(transactionName);
							}
						}
						catch (Exception exception)
						{
							// A joined transaction is left untouched, so the caller decides
							// whether its other work survives this failure.
							if (localTransaction)
							{
								RollbackTransaction(transactionName);
							}

							// A bare rethrow keeps the original exception for the outer handlers,
							// which then pass it through or wrap it.
							throw;
						}
					}
				}
				catch (DomainException DomainEx)
				{
					// almost OBL-18 - user in domain must be unique and admin must not be changed
					throw DomainEx;
				}
				catch (Exception Ex)
				{
					// Any non-domain failure, such as a provider or transaction error, reaches
					// callers only as UserDataOperationFailed with the cause attached.
					throw new RALROVO.Domain2.Shared.Exception.DomainException(RALROVO.Domain2.Shared.Exception.DomainExceptionType.UserDataOperationFailed, Ex);
				}


			}


		}

		#endregion



		#region UpdateContactInfoAsync

		/// <summary> Update data in contact
		/// </summary>
		/// <exception cref="Domain2.Shared.Exceptions.DomainException"></exception>
		public async Task UpdateContactInfoAsync(ContactInfo contactInfo, List<ContactInfo.ContactInfoKeys> keysToUpdate, string transactionName, AuditMessageCtx auditMessageCtx)
		{

			// Follows the same scope, validation, local-transaction and error pattern as the
			// domain update, applied to a contact.
			using (new Domain2.Store.Store.StoreStatisticsOperator(transactionName, nameof(this.UpdateContactInfo)))
			{

				try
				{
					// Null or empty keys make the whole call a no-op, and the Guid is not checked
					// in that case.
					if (keysToUpdate != null && keysToUpdate.Count > 0)
					{
						if (contactInfo.Guid == null)
						{
							// hash table does not allow null key as guid, we will throw exception when the guid is null
							throw new RALROVO.Domain2.Shared.Exception.DomainException(RALROVO.Domain2.Shared.Exception.DomainExceptionType.UserDataOperationFailed, "ContactInfo: Guid can't be null on UPDATE");
						}
						// The owning domain of a contact cannot be changed through this path.
						// Asking for it throws before any transaction or write.
						if (keysToUpdate.Contains(ContactInfo.ContactInfoKeys.Domain))
						{
							throw new RALROVO.Domain2.Shared.Exception.DomainException(RALROVO.Domain2.Shared.Exception.DomainExceptionType.UserDataOperationFailed, "ContactInfo: Unsupported key to UPDATE");
						}
						
						// Uniqueness of contact per super/sub-domain
						if(keysToUpdate.Contains(ContactInfo.ContactInfoKeys.Name))
						{
							// Name uniqueness is checked only when the name changes, and it runs
							// outside any local transaction.
							await StoreRules.CheckContactNameUniqueness(contactInfo, transactionName, auditMessageCtx);
						}

						bool localTransaction = !IsTransactionSet(transactionName);

						if (localTransaction)
						{
							transactionName = "UpdateContactInfoAsync_" + Guid.NewGuid().ToString();
							StartTransaction(transactionName);
						}

					
						try
						{
							// The stored contact is read inside the transaction so it matches the
							// state the write will replace.
							ContactInfo contactOriginal = await StoreRules.GetContactInfoOriginal(contactInfo, transactionName, auditMessageCtx);

							// Clearing ContactDetail on the fetched original means the audit entry
							// compares only the contact's own fields, not its nested data items.
							if (contactOriginal != null)
								contactOriginal.ContactDetail = null;

							await StoreRules.InsertAuditDataMessageAsync(
									auditMessageCtx, "Contact updated", transactionName,
									contactOriginal, contactInfo,null);

							await StoreProvider.GetProvider().GetStore().UpdateContactInfoAsync(contactInfo, keysToUpdate, transactionName, null);
							// The change event is keyed by the contact's owning domain, not the
							// contact Guid. Unlike the domain update, no cache item is cleared
							// here.
							ChangeController.Instance.DomainChanged(contactInfo.OwnerContext_Domain);

							if (localTransaction)
							{
								CommitTransaction(transactionName);
							}
						}
						catch (Exception exception)
						{
							if (localTransaction)
							{
								RollbackTransaction(transactionName);
							}

							throw;
						}
					}
				}
				catch (DomainException DomainEx)
				{
					// almost OBL-18 - user in domain must be unique and admin must not be changed
					throw DomainEx;
				}
				catch (Exception Ex)
				{
					throw new RALROVO.Domain2.Shared.Exception.DomainException(RALROVO.Domain2.Shared.Exception.DomainExceptionType.UserDataOperationFailed, Ex);
				}
			}
		}

		#endregion


		#region UpdateContactInfoDataAsync

		/// <summary> Update data in contact
		/// </summary>
		/// <exception cref="Domain2.Shared.Exceptions.DomainException"></exception>
		public async Task UpdateContactInfoDataAsync(ContactInfoData contactInfoData, List<ContactInfoData.ContactInfoDataKeys> keysToUpdateData, string transactionName, AuditMessageCtx auditMessageCtx)
		{

			// Updates a single contact data item under the same pattern, with no name or
			// domain-key rules.
			using (new Domain2.Store.Store.StoreStatisticsOperator(transactionName, nameof(this.UpdateContactInfoData)))
			{

				try
				{
					if (keysToUpdateData != null && keysToUpdateData.Count > 0)
					{
						// A null Guid is only rejected when there is something to update.
						if (contactInfoData.Guid == null)
						{
							// hash table does not allow null key as guid, we will throw exception when the guid is null
							throw new RALROVO.Domain2.Shared.Exception.DomainException(RALROVO.Domain2.Shared.Exception.DomainExceptionType.UserDataOperationFailed, "contactInfoData: Guid can't be null on UPDATE");
						}
				
						bool localTransaction = !IsTransactionSet(transactionName);

						if (localTransaction)
						{
							transactionName = "UpdateContactInfoDataAsync_" + Guid.NewGuid().ToString();
							StartTransaction(transactionName);
						}

					
						try
						{
							// The original data item is fetched inline, inside the transaction,
							// and passed to the audit as the prior state.
							await StoreRules.InsertAuditDataMessageAsync(
								auditMessageCtx, "Contact updated",
								transactionName, await StoreRules.GetContactInfoDataOriginal(contactInfoData, transactionName, auditMessageCtx), contactInfoData, null);

						
							await StoreProvider.GetProvider().GetStore().UpdateContactInfoDataAsync(contactInfoData, keysToUpdateData, transactionName, null);
							// Listeners are told that the owning domain changed, since contact
							// data has no event of its own here.
							ChangeController.Instance.DomainChanged(contactInfoData.OwnerContext_Domain);

							if (localTransaction)
							{
								CommitTransaction(transactionName);
							}
						}
						catch (Exception exception)
						{
							if (localTransaction)
							{
								RollbackTransaction(transactionName);
							}

							throw;
						}
					}
				}
				catch (DomainException DomainEx)
				{
					// almost OBL-18 - user in domain must be unique and admin must not be changed
					throw DomainEx;
				}
				catch (Exception Ex)
				{
					throw new RALROVO.Domain2.Shared.Exception.DomainException(RALROVO.Domain2.Shared.Exception.DomainExceptionType.UserDataOperationFailed, Ex);
				}


			}


		}

		#endregion


		#region UpdateAddressInfoAsync

		/// <summary> Update data in address
		/// </summary>
		/// <exception cref="Domain2.Shared.Exceptions.DomainException"></exception>
		public async Task UpdateAddressInfoAsync(AddressInfo addressInfo, List<AddressInfo.AddressInfoKeys> keysToUpdate, string transactionName, AuditMessageCtx auditMessageCtx)
		{

			// Address updates use the same pattern, with no field-specific rules beyond the Guid
			// check.
			using (new Domain2.Store.Store.StoreStatisticsOperator(transactionName, nameof(this.UpdateAddressInfo)))
			{

				try
				{
					if (keysToUpdate != null && keysToUpdate.Count > 0)
					{
						if (addressInfo.Guid == null)
						{
							// hash table does not allow null key as guid, we will throw exception when the guid is null
							throw new RALROVO.Domain2.Shared.Exception.DomainException(RALROVO.Domain2.Shared.Exception.DomainExceptionType.UserDataOperationFailed, "AddressInfo: Guid can't be null on UPDATE");
						}
				
						bool localTransaction = !IsTransactionSet(transactionName);

						if (localTransaction)
						{
							transactionName = "UpdateAddressInfoAsync_" + Guid.NewGuid().ToString();
							StartTransaction(transactionName);
						}

					
						try
						{
							// The address is read before the write so the audit can record the
							// prior values next to the new ones.
							AddressInfo addressOriginal = await StoreRules.GetAddressInfoOriginal(addressInfo, transactionName, auditMessageCtx);
							await StoreRules.InsertAuditDataMessageAsync(
								auditMessageCtx, "Address updated",
								transactionName, addressOriginal, addressInfo,null);

							await StoreProvider.GetProvider().GetStore().UpdateAddressInfoAsync(addressInfo, keysToUpdate, transactionName, null);
							// The event is raised with the address's owning domain, before the
							// local commit.
							ChangeController.Instance.DomainChanged(addressInfo.OwnerContext_Domain);

							if (localTransaction)
							{
								CommitTransaction(transactionName);
							}
						}
						catch (Exception exception)
						{
							if (localTransaction)
							{
								RollbackTransaction(transactionName);
							}

							throw;
						}
					}
				}
				catch (DomainException DomainEx)
				{
					// almost OBL-18 - user in domain must be unique and admin must not be changed
					throw DomainEx;
				}
				catch (Exception Ex)
				{
					throw new RALROVO.Domain2.Shared.Exception.DomainException(RALROVO.Domain2.Shared.Exception.DomainExceptionType.UserDataOperationFailed, Ex);
				}


			}


		}

		#endregion


		#region InsertDomainAsync

		/// <summary> Insert domain and set default role permissions and default limits
		/// </summary>
		/// <returns> Domain Guid </returns>
		public async Task<Guid> InsertDomainAsync(DomainInfoDetail domainInfoDetail, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			// Creating a domain copies several sets of settings onto it inside one transaction, so
			// a failure in any of them removes the whole domain.
			using(new Domain2.Store.Store.StoreStatisticsOperator(transactionName, nameof(this.InsertDomain)))
			{

				try
				{
					#region Check name uniqueness and checking if name conforms to Definitiions of RALROVO.Domain2.DomainException


					// Checking if name conforms to the RALROVO.Domain2 Domainspecification
					StoreRules.CheckDomainNameLetters(domainInfoDetail);

					// Checking if name folows our uniqueness defition based on RALROVO store definition
					await StoreRules.CheckDomainNameUniqueness(domainInfoDetail, transactionName, auditMessageCtx);
				

					#endregion Check user name
				

					#region Check System limits

					// The system-wide limit is checked before the transaction opens. A limit
					// breach throws a DomainException and nothing is written.
					await StoreRules.CheckSystemLimits(SystemLimitation.SystemLimitationKeys_Key.MaxUsers, transactionName, auditMessageCtx);

					#endregion Check System limits


					// When the caller owns the transaction, a later failure rolls back nothing
					// here and the caller must discard the partial domain.
					bool localTransaction = !IsTransactionSet(transactionName);

					if(localTransaction)
					{
						transactionName = "InsertDomainAsync_" + Guid.NewGuid().ToString();
						StartTransaction(transactionName);
					}


					try
					{
						#region Insert domain
						//insert Domain into Store
						Guid domainGuid = await StoreProvider.GetProvider().GetStore().InsertDomainAsync(domainInfoDetail, transactionName, null).ConfigureAwait(false);

                        // The audit comes after the insert because its message includes the Guid
                        // the store just assigned.
                        await StoreRules.InsertAuditDataMessageAsync(
							auditMessageCtx, "Domain inserted: " + domainGuid.ToString(), transactionName,
							null, domainInfoDetail,
							null);
						#endregion

						#region Insert role default permissions
						// Runs once for every value of the role enum. Each role's default
						// permissions are read with a null first argument and written under the
						// new domain Guid.
						foreach (DomainInfoRole.DomainInfoRoleKeys_Role userRole in DataModelHelpers.EnumGetValues<DomainInfoRole.DomainInfoRoleKeys_Role>())
						{

							// The current transaction name goes to these nested calls, so their
							// reads and writes run inside the same transaction.
							List<PermissionInfo> permissionList = await GetRoleDefaultPermissionsAsync(null, userRole, transactionName, auditMessageCtx);
							
							await UpdateRoleDefaultPermissionsAsync(domainGuid, userRole, permissionList, transactionName, auditMessageCtx);

						}
						#endregion Insert role default permissions

						#region Insert role limit permissions

						foreach (DomainInfoRole.DomainInfoRoleKeys_Role userRole in DataModelHelpers.EnumGetValues<DomainInfoRole.DomainInfoRoleKeys_Role>())
						{
							// The role named limit is skipped for limit permissions. Every other
							// role gets its limit permissions copied the same way as the defaults.
							if (userRole != DomainInfoRole.DomainInfoRoleKeys_Role.limit)
							{
								List<PermissionInfo> permissionList = await GetRoleLimitPermissionsAsync(null, userRole, transactionName, auditMessageCtx);
								await UpdateRoleLimitPermissionsAsync(domainGuid, userRole, permissionList, transactionName, auditMessageCtx);
							}
						}
						#endregion Insert role limit permissions


						#region Insert role default limitations

						// Domain limitations are read with a null domain argument and written
						// under the new domain Guid.
						List<DomainLimitation> limitationList = await GetDomainLimitationsAsync(null, transactionName, auditMessageCtx);
						await UpdateDomainLimitationsAsync(limitationList, domainGuid, transactionName, auditMessageCtx);

						#endregion Insert role default permissions
						#region Insert AuthType[] policy

						// The authentication-type policy is copied the same way and is the last
						// step before the commit.
						List<AuthTypePolicyInfo> AuthTypePolicyInfoList = await GetDomainAuthTypePolicyAsync(null, null, transactionName, auditMessageCtx);
						await UpdateDomainAuthTypePolicyAsync(AuthTypePolicyInfoList, domainGuid, transactionName, auditMessageCtx);

						#endregion Insert role default permissions

						if(localTransaction)
						{
							CommitTransaction(transactionName);
						}

						// The Guid is returned only after a local commit, or right away when the
						// caller owns the transaction.
						return domainGuid;
					}
					catch (Exception exception)
					{
						// Any failure in the inserts or copies rolls back a local transaction, and
						// the domain row is discarded with it.
						if(localTransaction)
						{
							RollbackTransaction(transactionName);
						}

						throw;
					}
				}
				catch (DomainException DomainEx)
				{
					// almost OBL-18 - user in domain must be unique and admin must not be changed
					throw DomainEx;
				}
				catch (Exception Ex)
				{
					throw new RALROVO.Domain2.Shared.Exception.DomainException(RALROVO.Domain2.Shared.Exception.DomainExceptionType.UserDataOperationFailed, Ex);
				}
			}

		}

		#endregion


		#region InsertContactInfoAsync

		/// <summary> Insert contact
		/// </summary>
		/// <returns> Contact Guid </returns>
		public async Task<Guid> InsertContactInfoAsync(ContactInfo contactInfo, string transactionName, AuditMessageCtx auditMessageCtx)
		{

			// Inserts a contact and any nested data items in one transaction and returns the new
			// contact Guid.
			using (new Domain2.Store.Store.StoreStatisticsOperator(transactionName, nameof(this.InsertContactInfo)))
			{

				try
				{
					// Uniqueness is checked before the transaction opens. Failing it throws a
					// DomainException and nothing is written.
					await StoreRules.CheckContactNameUniqueness(contactInfo, transactionName, auditMessageCtx);


					bool localTransaction = !IsTransactionSet(transactionName);

					if (localTransaction)
					{
						transactionName = "InsertContactInfoAsync_" + Guid.NewGuid().ToString();
						StartTransaction(transactionName);
					}


					try
					{
						// The provider assigns the contact Guid, and that Guid is then used for
						// the audit and for each nested data item.
						Guid ContactGuid = await StoreProvider.GetProvider().GetStore().InsertContactInfoAsync(contactInfo, transactionName, null).ConfigureAwait(false);
						await StoreRules.InsertAuditDataMessageAsync(
							auditMessageCtx, "Contact inserted: " + ContactGuid.ToString(), transactionName,
							null, contactInfo,  null);

						// Nested items go straight to the provider store with the new contact Guid
						// and the same transaction. This skips this class's
						// InsertContactInfoDataAsync, so its domain limit check and per-item audit
						// do not run for them.
						if (contactInfo.ContactDetail != null)
						{
							foreach (ContactInfoData contactData in contactInfo.ContactDetail)
							{
								await StoreProvider.GetProvider().GetStore().InsertContactInfoDataAsync(ContactGuid, contactData, transactionName, auditMessageCtx);
							}
						}

						// One change event covers the contact and all of its data items.
						ChangeController.Instance.DomainChanged(contactInfo.OwnerContext_Domain);

						if (localTransaction)
						{
							CommitTransaction(transactionName);
						}

						return ContactGuid;
					}
					catch (Exception exception)
					{
						if (localTransaction)
						{
							RollbackTransaction(transactionName);
						}

						throw;
					}
				}
				catch (DomainException DomainEx)
				{
					// almost OBL-18 - user in domain must be unique and admin must not be changed
					throw DomainEx;
				}
				catch (Exception Ex)
				{
					throw new RALROVO.Domain2.Shared.Exception.DomainException(RALROVO.Domain2.Shared.Exception.DomainExceptionType.UserDataOperationFailed, Ex);
				}
			}

		}

		#endregion


		#region InsertContactInfoDataAsync

		/// <summary> Insert contact data
		/// </summary>
		/// <returns> Contact Guid </returns>
		public async Task<Guid> InsertContactInfoDataAsync(Guid contactInfoGuid, ContactInfoData contactInfoData, string transactionName, AuditMessageCtx auditMessageCtx)
		{

			// Inserts one data item under an existing contact after checking the owning domain's
			// data-size limit.
			using (new Domain2.Store.Store.StoreStatisticsOperator(transactionName, nameof(this.InsertContactInfoData)))
			{

				try
				{
					// The limit is checked against the item's owning domain before the transaction
					// opens. A breach throws and nothing is written.
					await StoreRules.CheckDomainLimits(contactInfoData.OwnerContext_Domain, DomainLimitation.DomainLimitationsKeys_Key.MaxDomainContactDataSize, transactionName, auditMessageCtx);

					bool localTransaction = !IsTransactionSet(transactionName);

					if (localTransaction)
					{
						transactionName = "InsertContactInfoDataAsync_" + Guid.NewGuid().ToString();
						StartTransaction(transactionName);
					}


					try
					{
						// The item is written under the contact Guid passed in, and the store
						// returns the new item's own Guid.
						Guid ContactDataGuid = await StoreProvider.GetProvider().GetStore().InsertContactInfoDataAsync(contactInfoGuid, contactInfoData, transactionName, null).ConfigureAwait(false);
						await StoreRules.InsertAuditDataMessageAsync(
							auditMessageCtx, "ContactData inserted: " + ContactDataGuid.ToString(), transactionName,
							null, contactInfoData,  null);

						ChangeController.Instance.DomainChanged(contactInfoData.OwnerContext_Domain);

						if (localTransaction)
						{
							// The commit comes after the audit and the change event, so a failure
							// in either rolls back the insert.
							CommitTransaction(transactionName);
						}

						return ContactDataGuid;
					}
					catch (Exception exception)
					{
						if (localTransaction)
						{
							RollbackTransaction(transactionName);
						}

						throw;
					}
				}
				catch (DomainException DomainEx)
				{
					// almost OBL-18 - user in domain must be unique and admin must not be changed
					throw DomainEx;
				}
				catch (Exception Ex)
				{
					throw new RALROVO.Domain2.Shared.Exception.DomainException(RALROVO.Domain2.Shared.Exception.DomainExceptionType.UserDataOperationFailed, Ex);
				}

			}

		}

		#endregion


		#region InsertAddressInfoAsync

		/// <summary> Insert address 
		/// </summary>
		/// <returns> Address Guid </returns>
		public async Task<Guid> InsertAddressInfoAsync(AddressInfo addressInfo, string transactionName, AuditMessageCtx auditMessageCtx)
		{

			// Inserts an address after checking the owning domain's address-data limit and returns
			// the new address Guid.
			using (new Domain2.Store.Store.StoreStatisticsOperator(transactionName, nameof(this.InsertAddressInfo)))
			{

				try
				{
					// The limit check uses the address's owning domain and runs before any
					// transaction exists.
					await StoreRules.CheckDomainLimits(addressInfo.OwnerContext_Domain, DomainLimitation.DomainLimitationsKeys_Key.MaxAddressDataSize, transactionName, auditMessageCtx);

					bool localTransaction = !IsTransactionSet(transactionName);

					if (localTransaction)
					{
						transactionName = "InsertAddressInfoAsync_" + Guid.NewGuid().ToString();
						StartTransaction(transactionName);
					}


					try
					{
						// The audit and the change event are written after the insert, so the
						// returned Guid can go into the audit text.
						Guid AddressGuid = await StoreProvider.GetProvider().GetStore().InsertAddressInfoAsync(addressInfo, transactionName, null).ConfigureAwait(false);
						await StoreRules.InsertAuditDataMessageAsync(
							auditMessageCtx, "Address inserted: " + AddressGuid.ToString(), transactionName,
							null, addressInfo,  null);

						ChangeController.Instance.DomainChanged(addressInfo.OwnerContext_Domain);
						if (localTransaction)
						{
							CommitTransaction(transactionName);
						}

						return AddressGuid;
					}
					catch (Exception exception)
					{
						if (localTransaction)
						{
							RollbackTransaction(transactionName);
						}

						throw;
					}
				}
				catch (DomainException DomainEx)
				{
					// almost OBL-18 - user in domain must be unique and admin must not be changed
					throw DomainEx;
				}
				catch (Exception Ex)
				{
					throw new RALROVO.Domain2.Shared.Exception.DomainException(RALROVO.Domain2.Shared.Exception.DomainExceptionType.UserDataOperationFailed, Ex);
				}


			}

		}

		#endregion


		/// <summary> Delete domain + delete all its users and tokens
		/// </summary>
		public async Task DeleteDomainAsync(Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			// Whether a transaction is active is asked of the provider store directly, and a local
			// transaction is started before the statistics scope. That scope is therefore labelled
			// with the local name.
			bool isTransactionSet = StoreProvider.GetProvider().GetStore().IsTransactionSet(transactionName);

			if (!isTransactionSet)
			{
				// no transaction was started - starting a new local transaction
				transactionName = "DeleteDomainAsync_" + Guid.NewGuid().ToString();
				StartTransaction(transactionName);
			}
			
			// Every failure path below rolls back the local transaction itself, because it was
			// opened outside this try.
			using(new Domain2.Store.Store.StoreStatisticsOperator(transactionName, nameof(this.DeleteDomain)))
			{

				try
				{
					
					// Takes the first entry of the lookup. If the domain does not exist, indexing
					// an empty list throws, which is wrapped and rolls back a local transaction.
					List<DomainInfoDetail> curDomains = await StoreProvider.GetProvider().GetStore().GetDomainInfoDetailAsync(domainGuid, null, null, null, null, transactionName, null);
					DomainInfoDetail domain2deleteOrig = curDomains[0];

					// The instance-wide setting forces permanent deletion. Only when it is off do
					// the rules decide between removal and a state change.
					bool deletePermanently = m_PermanentlyDeleteUserOrDomain;
					if(!deletePermanently)
					{
						deletePermanently = await StoreRules.PermanentlyDeleteDomainOrUpdateStateOnly(domainGuid, transactionName, auditMessageCtx);
					}
					
					if(deletePermanently)
					{
						// The audit is written before the provider delete while the original
						// domain data is still in hand.
						await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Domain deleted", transactionName,
                                domain2deleteOrig, 
                                null);
                        
                        await StoreProvider.GetProvider().GetStore().DeleteDomainAsync(domainGuid, transactionName, null);
						
						// Permission data cached for the domain's users is dropped only on
						// permanent deletion, since the users are removed with the domain.
						PermissionManager.RemoveUsersCachedData(domainGuid);
					}
					else
					{
						// A soft delete marks the stored domain Deleted and sets DeleteAfter. For
						// example, with a limit of 30 days, a deletion now sets DeleteAfter to now
						// plus 30 days in UTC.
						DomainInfoDetail domainUpdate = domain2deleteOrig;
						domainUpdate.State = DomainInfoDetail.DomainInfoDetailKeys_State.Deleted;
						domainUpdate.DeleteAfter = DateTime.UtcNow.AddDays(m_MaxDaysToPermanentDeleteUserOrDomain);
						List<DomainInfoDetail.DomainInfoDetailKeys> updateKeys = new List<DomainInfoDetail.DomainInfoDetailKeys>()
						{
							 DomainInfoDetail.DomainInfoDetailKeys.State,
							DomainInfoDetail.DomainInfoDetailKeys.DeleteAfter
						};

						// The nested update sees an active transaction and joins it. Because only
						// State and DeleteAfter are in the keys, the name rules are skipped.
						await UpdateDomainInfoDetailAsync(domainUpdate, updateKeys, transactionName, auditMessageCtx);
					}
					
					// The cache is cleared and DomainRemoved is raised on both paths, so listeners
					// treat a soft-deleted domain as gone.
					m_DomainCache.ClearCachedItem(domain2deleteOrig);
					ChangeController.Instance.DomainRemoved(domainGuid);

					// The commit happens only when this method opened the transaction.
					if (!isTransactionSet)
					{
						// there was no transaction before the end of the method - commiting the local transaction
						CommitTransaction(transactionName);
					}
				}
				catch (DomainException DomainEx)
				{
					// A DomainException rolls back only a local transaction and then passes
					// through unchanged.
					if (!isTransactionSet)
					{
						// there was no transaction before the end of the method - rollbacking the local transaction
						RollbackTransaction(transactionName);
					}

						// almost OBL-18 - user in domain must be unique and admin must not be changed
					throw DomainEx;
				}
				catch (Exception Ex)
				{
					// Other failures also roll back only a local transaction.
					if (!isTransactionSet)
					{
						// there was no transaction before the end of the method - rollbacking the local transaction
						RollbackTransaction(transactionName);
					}

					// Other failures leave as UserDataOperationFailed with the original exception
					// attached.
					throw new RALROVO.Domain2.Shared.Exception.DomainException(RALROVO.Domain2.Shared.Exception.DomainExceptionType.UserDataOperationFailed, Ex);
				}
			}

		}


	}
}
