/*
 * Keeps acknowledgement codes for message groups and their items in an in-memory dictionary, gets
 * each new code's identifier from the NotificationGateClient, and mirrors every change to all
 * configured stores in the background. The constructor loads every store's codes into the
 * dictionary and starts a 100 ms timer. Public calls then read or change the dictionary and only
 * queue store work in three pending lists: set, delete and ValidTo update. On each tick the timer
 * handler removes expired codes, takes and clears the pending lists under the lock, and writes
 * them to every store outside it. One SemaphoreSlim guards the dictionary and the pending lists,
 * and callers receive copies rather than the stored instances. Incoming message text is scanned
 * for codes, so the matching context data items can be collected for acknowledgement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.NotificationGate.Shared.RemoteData;
using RALROVO.NotificationGate.ServerAccess;
using RALROVO.NotificationLibrary.Shared.Action.Acknowledge;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Condition;
using System.Timers;
using Microsoft.Extensions.Logging;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.NotificationLibrary.Shared.Event;
using RALROVO.NotificationLibrary.Shared.Store;

namespace RALROVO.NotificationLibrary.Base.Action.Service
{
    /// <summary>
    /// Service is responsible for generate codes to AckMessages and to persist them
    /// Generating is done via remote NotificationGate service which uniquely identifies identificator by string "group" and number "groupType" together
    /// </summary>
    public class AckCodeManager : IAckCodeManager, IDisposable
    {
        /// <summary>
        /// Prefix used when the item id is null, marking a group code; CodePrefixPoint is used when
        /// an item id is given. The prefix is followed by the server identifier, so identifier "42"
        /// gives "s42" or "i42", and that full string is the dictionary key.
        /// </summary>
        public const string CodePrefixGroup = "s";
        public const string CodePrefixPoint = "i";

        private ILogger m_Logger = null;
        /// <summary>
        /// Codes keyed by their full prefixed Code string, such as "i42". Holds copies owned by
        /// this class, and every access goes under m_AckMessageCodesLock.
        /// </summary>
        private IDictionary<string, AckMessageCode> m_AckMessageCodes = new Dictionary<string, AckMessageCode>();
        /// <summary>
        /// Copies of newly created codes waiting for the timer to write them to every store; filled
        /// under the lock, then drained and cleared by CheckOldCodesAndChangesToStore.
        /// </summary>
        private IList<AckMessageCode> m_AckMessageCodes_Store_ToSet = new List<AckMessageCode>();
        /// <summary>
        /// Copies of removed codes, whether removed explicitly or by expiry, waiting to be deleted
        /// from every store.
        /// </summary>
        private IList<AckMessageCode> m_AckMessageCodes_Store_ToDelete = new List<AckMessageCode>();
        /// <summary>
        /// Copies of existing codes whose ValidTo was extended by a repeated lookup, waiting for
        /// UpdateAckMessageCodeValidTo on every store.
        /// </summary>
        private IList<AckMessageCode> m_AckMessageCodes_Store_ToValidToUpdate = new List<AckMessageCode>();
        /// <summary>
        /// Single-entry, non-reentrant lock for the dictionary and the three pending lists. Code
        /// that already holds it must call RemoveAckMessageCode_Internal with alreadyLocked true,
        /// or the second WaitAsync would wait forever.
        /// </summary>
        private SemaphoreSlim m_AckMessageCodesLock = new SemaphoreSlim(1, 1);
        private NotificationGateClient m_NotificationGateClient = null;
        private CancellationToken m_CancellationToken;
        private IEnumerable<IStore_AckCodeManager> m_Stores = null;
        /// <summary>
        /// Resolves a group id to its ConditionEvalCtx when codes found in a message are turned
        /// into data items to acknowledge. A null result gives that code a null item list.
        /// </summary>
        private Func<Guid, ConditionEvalCtx> m_ConditionEvalCtxGetterByGroupId = null;

        /// <summary>
        /// Gets Timer for check and save to DB
        /// </summary>
        private System.Timers.Timer m_Timer = null;

        /// <summary>
        /// Gets if I am in object removing process
        /// </summary>
        private volatile bool m_IsInProcess = false;

        /// <summary>
        /// Lifetime added to the current UTC time both when a new code is created and each time an
        /// existing code is looked up again, so repeated lookups keep pushing its expiry forward.
        /// </summary>
        private TimeSpan m_AckCodeValidTo_WhenCreateNew;
        
        /// <summary>
        /// Loads every stored code synchronously, blocking on each store's GetAckMessageCodes,
        /// before the timer starts, so the dictionary is complete before the first expiry check or
        /// flush. If two stores hold the same code, the store enumerated later wins because the
        /// indexer overwrites.
        /// </summary>
        public AckCodeManager(
            ILoggerFactory loggerFactory,
            IAudit audit,
            NotificationGateClient notificationGateClient,
            IEnumerable<IStore_AckCodeManager> store,
            CancellationToken applicationStoppingToken,
            TimeSpan ackCodeValidTo_WhenCreateNew,
            Func<Guid, ConditionEvalCtx> conditionEvalCtxGetterByGroupId
            )
        {
            //setup logger
            m_Logger = (loggerFactory != null) ? loggerFactory.CreateLogger<AckCodeManager>() : null;

            this.m_Stores = store;
            this.m_NotificationGateClient = notificationGateClient;
            this.m_CancellationToken = applicationStoppingToken;
            this.m_AckCodeValidTo_WhenCreateNew = ackCodeValidTo_WhenCreateNew;
            this.m_ConditionEvalCtxGetterByGroupId = conditionEvalCtxGetterByGroupId;

            foreach (IStore_AckCodeManager itemStore in this.m_Stores)
            {
                foreach (AckMessageCode amc in itemStore.GetAckMessageCodes().Result)
                {
                    this.m_AckMessageCodes[amc.Code] = amc;
                }
            }

            this.m_Timer = new System.Timers.Timer();
            this.m_Timer.AutoReset = true;
            this.m_Timer.Interval = 100;//ms
            // The handler is async void, so a tick returns to the timer at its first await;
            // m_IsInProcess keeps later ticks from starting while that run is unfinished.
            this.m_Timer.Elapsed += CheckOldCodesAndChangesToStore;
            this.m_Timer.Start();
        }

        /// <summary>
        /// Name of code group for Identificators on server
        /// </summary>
        public string IdentifierGroup
        {
            get
            {
                // Sent as Group in both GetIdentifier and RemoveIdentifier, so identifiers are
                // removed in the same server group they were created in.
                return "NotificationLibrary.AckCodeManager";
            }
        }

        /// <summary>
        /// Gets AckMessageCode of Ack code for GroupId, CtxDataItemId
        /// </summary>
        public async Task<AckMessageCode> GetAckMessageCode(string code)
        {
            await this.m_AckMessageCodesLock.WaitAsync();
            try
            {
                // Exact, case-sensitive lookup on the full prefixed code. Returns a copy so the
                // caller cannot change the stored entry, and null when the code is unknown.
                if (this.m_AckMessageCodes.ContainsKey(code) == true)
                {
                    return this.m_AckMessageCodes[code].Copy();
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                this.m_AckMessageCodesLock.Release();
            }
        }

        /// <summary>
        /// Gets AckMessageCode for GroupId and ConditionEvalCtxDataItemId
        /// </summary>
        public async Task<AckMessageCode> GetAckMessageCode(Guid groupId, string conditionEvalCtxDataItemId, string conditionEvalCtxDataKey_WhenCreateNew, bool isMessagePreview = false)
        {
            //if message is only for preview, then return simple instance of AckMessageCode
            if (isMessagePreview == true)
            {
                // Preview codes skip the lock, the server and the dictionary. The code is the
                // prefix plus "001", such as "i001" for an item, and nothing is stored or queued.
                return new AckMessageCode()
                {
                    Code = string.Format("{0}{1}", (conditionEvalCtxDataItemId == null) ? AckCodeManager.CodePrefixGroup : AckCodeManager.CodePrefixPoint, "001"),
                    CodeId = "001",
                    GroupId = groupId,
                    ConditionEvalCtxDataKey = conditionEvalCtxDataKey_WhenCreateNew,
                    ConditionEvalCtxDataItemId = conditionEvalCtxDataItemId,
                    Created = DateTime.UtcNow,
                    ValidTo = DateTime.UtcNow
                };
            }


            await this.m_AckMessageCodesLock.WaitAsync();
            try
            {
                var now = DateTime.UtcNow;
                // Computed once and used both to extend an existing code and to date a new one;
                // with a two-hour lifetime it is now plus two hours.
                var validTo = now.Add(this.m_AckCodeValidTo_WhenCreateNew);

                //if exists message for groupId and conditionEvalCtxDataItemId then return existing AckMessageCode
                AckMessageCode existingAckMessageCode = this.m_AckMessageCodes.FirstOrDefault(x => x.Value.GroupId == groupId && x.Value.ConditionEvalCtxDataItemId == conditionEvalCtxDataItemId).Value;
                if (existingAckMessageCode != null)
                {
                    // The stored entry is changed in place and a copy is queued, so the timer
                    // writes the new ValidTo to the stores; the caller gets a separate copy.
                    existingAckMessageCode.ValidTo = validTo;
                    this.m_AckMessageCodes_Store_ToValidToUpdate.Add(existingAckMessageCode.Copy());
                    return existingAckMessageCode.Copy();
                }

                
                //else generate new code
                this.m_Logger.LogTrace($"AckCodeManager.GetAckMessageCode -> going to generate new code for groupId={groupId},conditionEvalCtxDataItemId={conditionEvalCtxDataItemId?.ToString() ?? "NULL"},validTo={validTo}");
                // The server call is awaited while the lock is held, so other lookups, scans,
                // removals and the timer's flush wait until it returns.
                GlobalResponse<GetIdentifierResponse> response = await this.m_NotificationGateClient.GetIdentifier(new GlobalRequest<GetIdentifierRequest>(
                    new CommonRequest()
                    ,
                    new GetIdentifierRequest()
                    {
                        Group = this.IdentifierGroup,
                        IdentifierType = (int)IdentificatorType.Invalidatable,
                        ValidTo = validTo.AddHours(1)//aby si server urcite nesmazal identifikator s mojou casovou peciatkou
                    }));

                // A null response or Result, or a nonzero Result.Code, becomes an exception that
                // is logged and rethrown; nothing is added to the dictionary or queued.
                if (response == null || response.Result == null)
                {
                    throw new Exception("GetIdentifier response return Result=null");
                }
                else if (response.Result.Code != 0)
                {
                    throw new Exception("GetIdentifier response return errorCode: " + response.Result.ToString());
                }
                else
                {
                    //add object to container
                    AckMessageCode acm = new AckMessageCode()
                    {
                        Code = string.Format("{0}{1}", (conditionEvalCtxDataItemId == null) ? AckCodeManager.CodePrefixGroup : AckCodeManager.CodePrefixPoint, response.Data.Identifier),
                        CodeId = response.Data.Identifier,
                        GroupId = groupId,
                        ConditionEvalCtxDataKey = conditionEvalCtxDataKey_WhenCreateNew,
                        ConditionEvalCtxDataItemId = conditionEvalCtxDataItemId,
                        Created = DateTime.UtcNow,
                        ValidTo = validTo
                    };
                    // The dictionary and the pending list each get their own copy, and the caller
                    // gets acm itself, so none of the three share an instance.
                    this.m_AckMessageCodes[acm.Code] = acm.Copy();
                    this.m_AckMessageCodes_Store_ToSet.Add(acm.Copy());
                    this.m_Logger.LogTrace($"AckCodeManager.GetAckMessageCode -> generated new code {acm.ToString()} for groupId={groupId},conditionEvalCtxDataItemId={conditionEvalCtxDataItemId?.ToString() ?? "NULL"},validTo={validTo}");

                    return acm;
                }
            }
            catch (Exception ex)
            {
                this.m_Logger.LogError("GetAckMessageCode ERROR:" + ex.ToString());
                throw;
            }
            finally
            {
                this.m_AckMessageCodesLock.Release();
            }
        }

        /// <summary>
        /// Gets Ack message codes and data editation which was found in message string
        /// </summary>
        public async Task<IEnumerable<Tuple<AckMessageCode, IEnumerable<IConditionEvalCtxDataItem>>>> GetAckMessageCodesFoundInString(string inputString)
        {
            await this.m_AckMessageCodesLock.WaitAsync();
            try
            {
                //get both group and point codes
                List<AckMessageCode> codes = new List<AckMessageCode>();
                // Group codes are collected first, then item codes. Each prefix scan covers the
                // whole string on its own, so the result is ordered by prefix, not by position in
                // the text.
                codes.AddRange(GetAckMessageCodesFoundInString_INTERNAL_NeedToLock(inputString, AckCodeManager.CodePrefixGroup));
                codes.AddRange(GetAckMessageCodesFoundInString_INTERNAL_NeedToLock(inputString, AckCodeManager.CodePrefixPoint));

                //for each acm get copy of ctx data items which will be acknowledged
                return codes.Select(x =>
                {
                    List<IConditionEvalCtxDataItem> ctxDataItemsCopy = null;
                    // The context is resolved per code by its group id; when it is null the tuple
                    // carries a null item list rather than an empty one.
                    ConditionEvalCtx condEvalCtx = this.m_ConditionEvalCtxGetterByGroupId(x.GroupId);
                    if (condEvalCtx != null)
                    {
                        ctxDataItemsCopy = new List<IConditionEvalCtxDataItem>();
                        // Reads the context data stored under the key that was saved with the code
                        // when it was created.
                        var result = condEvalCtx.EnumerateContextDataInUpgradableLock(x.ConditionEvalCtxDataKey, (ReaderWriterLockSlim evalCtxDataLock, IConditionEvalCtxData condEvalCtxData) =>
                        {
                            if (condEvalCtxData != null)
                            {
                                Predicate<IConditionEvalCtxDataItem> matchCondition = null;
                                // Item codes match only items whose GetId equals the stored item
                                // id; for whole-group codes the predicate stays null and is passed
                                // on as null.
                                if (x.IsCodeForWholeGroup == false)
                                {
                                    matchCondition = new Predicate<IConditionEvalCtxDataItem>((IConditionEvalCtxDataItem item) => { return item.GetId() == x.ConditionEvalCtxDataItemId; });
                                }
                                ctxDataItemsCopy.AddRange(condEvalCtxData.GetItemsCopyToAcknowledgeInReadLock(matchCondition));
                            }
                        });

                        // A non-Ok result is only logged; the tuple is still returned with
                        // whatever items were collected.
                        if (result.ResultCodeType != ResultCodeType.Ok)
                        {
                            this.m_Logger.LogError($"GetAckMessageCodesFoundInString ERROR: groupId={x.GroupId}, key={x.ConditionEvalCtxDataKey}, itemId={x.ConditionEvalCtxDataItemId}, code={x.Code}");
                        }
                    }

                    // Pairs a copy of the stored code with the copied items, so the caller never
                    // holds a dictionary entry.
                    return new Tuple<AckMessageCode, IEnumerable<IConditionEvalCtxDataItem>>(x.Copy(), ctxDataItemsCopy);
                });
            }
            finally
            {
                this.m_AckMessageCodesLock.Release();
            }
        }

        /// <summary>
        /// Remove AckMessageCode for Ack code
        /// </summary>
        public async Task RemoveAckMessageCode(string code)
        {
            // Passes alreadyLocked false, so the internal method takes and releases the lock
            // itself.
            await this.RemoveAckMessageCode_Internal(code, false);
        }

        /// <summary>
        /// Remove AckMessageCode for GroupId and ConditionEvalCtxDataItemId
        /// </summary>
        public async Task RemoveAckMessageCode(Guid groupId, string conditionEvalCtxDataItemId)
        {
            await this.m_AckMessageCodesLock.WaitAsync();
            try
            {
                //under lock get ack codes that will be deleted
                var codes = this.m_AckMessageCodes.Where(x => x.Value.GroupId == groupId && x.Value.ConditionEvalCtxDataItemId == conditionEvalCtxDataItemId).Select(x => x.Value.Code).ToArray();

                this.m_Logger.LogTrace($"AckCodeManager.RemoveAckMessageCode -> remove code called for groupId={groupId} and conditionEvalCtxDataItemId={conditionEvalCtxDataItemId?.ToString() ?? "NULL"}, codes will be removed in count={codes.Count()}");

                //remove founded codes
                foreach (string code in codes)
                {
                    // alreadyLocked is true because this method already holds the non-reentrant
                    // semaphore. An exception for one code stops the loop and leaves the later
                    // codes in place.
                    await this.RemoveAckMessageCode_Internal(code, true);
                }
            }
            finally
            {
                this.m_AckMessageCodesLock.Release();
            }
        }



        /// <summary>
        /// Gets there Ack message codes and data editation which was found in message string
        /// </summary>
        private IEnumerable<AckMessageCode> GetAckMessageCodesFoundInString_INTERNAL_NeedToLock(string inputString, string codePrefix)
        {
            List<AckMessageCode> result = new List<AckMessageCode>();

            // The scan reads each token starting at the match index i. The token ends at the next
            // delimiter, and the next search starts right after that delimiter.
            int pos = 0;
            // The prefix search ignores case, so "S12" and "s12" are both found. An empty input
            // returns -1 and skips the loop.
            int i = inputString.IndexOf(codePrefix, pos, StringComparison.InvariantCultureIgnoreCase);
            while (i >= 0)
            {
                string code = "";
                // The token starts at the match itself, which may be inside a longer word. For
                // example, the "i" in "this" yields the token "is", which is kept only if it is a
                // dictionary key.
                pos = i;
                for (; pos < inputString.Length; pos++)
                {
                    bool exitNow = false;
                    switch (inputString[pos])
                    {
                        // Space, comma and semicolon end a token; any other character, including a
                        // line break, becomes part of it.
                        case ' ':
                            exitNow = true;
                            break;
                        case ',':
                            exitNow = true;
                            break;
                        case ';':
                            exitNow = true;
                            break;
                        default:
                            {
                                break;
                            }
                    }
                    if (exitNow == true)
                    {
                        // Steps past the delimiter so the next search starts after it. In "ack
                        // s12, I7" with prefix "s", the match is at 4, the token "s12" ends at the
                        // comma at 7, and the next search starts at 8.
                        pos++;
                        break;
                    }
                    code += inputString[pos].ToString();
                }
                this.m_Logger.LogTrace("code found: " + code);
                // With the single-letter prefixes used here, the token always begins with the
                // matched letter. That letter is replaced by the exact constant, so "I7" becomes
                // the key "i7", while the rest of the token keeps its case.
                if (code.StartsWith(codePrefix, StringComparison.InvariantCultureIgnoreCase))
                {
                    code = codePrefix + code.Substring(codePrefix.Length);
                }

                //get codes
                if (string.IsNullOrEmpty(code) == false && this.m_AckMessageCodes.ContainsKey(code) == true)
                {
                    result.Add(this.m_AckMessageCodes[code]);
                }

                // pos is at most Length here; when the token ran to the end of the string,
                // searching from Length returns -1 and ends the loop.
                i = inputString.IndexOf(codePrefix, System.Math.Min(pos, inputString.Length), StringComparison.InvariantCultureIgnoreCase);
            }

            //test if not found things
            if (result.Count == 0)
            {
                // Logged per prefix, so a message holding only group codes still logs this for the
                // item prefix.
                this.m_Logger.LogWarning("code not found in internal DB in message: " + inputString);
            }
            return result;
        }

        /// <summary>
        /// Removes the code locally first and then deregisters it on the server. The entry leaves
        /// the dictionary and is queued for store deletion before the remote call, so a failed or
        /// rejected RemoveIdentifier is logged and rethrown after the local removal is done.
        /// Unknown codes only log a warning.
        /// </summary>
        private async Task RemoveAckMessageCode_Internal(string code, bool alreadyLocked)
        {
            if (alreadyLocked == false)
            {
                await this.m_AckMessageCodesLock.WaitAsync();
            }
            try
            {
                if (this.m_AckMessageCodes.ContainsKey(code) == true)
                {
                    this.m_Logger.LogTrace("AckCodeManager.RemoveAckMessageCode -> remove code called: " + code);


                    //preserve CodeId for remote calling
                    string codeId = this.m_AckMessageCodes[code].CodeId;

                    this.m_AckMessageCodes_Store_ToDelete.Add(this.m_AckMessageCodes[code].Copy());
                    this.m_AckMessageCodes.Remove(code);

                    //tell server to remove identifikator with this ID
                    GlobalResponse<RemoveIdentifierResponse> response = await this.m_NotificationGateClient.RemoveIdentifier(new GlobalRequest<RemoveIdentifierRequest>(
                        new CommonRequest()
                        ,
                        new RemoveIdentifierRequest()
                        {
                            Group = this.IdentifierGroup,
                            Identifier = codeId
                        }));
                    this.m_Logger.LogInformation("AckCodeManager.RemoveAckMessageCode -> code removed: " + code);

                    if (response == null || response.Result == null)
                    {
                        throw new Exception("RemoveIdentifier response return Result=null");
                    }
                    else if (response.Result.Code != 0)
                    {
                        throw new Exception("RemoveIdentifier response return errorCode: " + response.Result.ToString());
                    }
                    else
                    {
                        this.m_Logger.LogTrace("AckCodeManager.RemoveAckMessageCode -> code deregistered: " + code);
                    }
                }
                else
                {
                    this.m_Logger.LogWarning("AckCodeManager.RemoveAckMessageCode -> code not found: " + code);
                }

            }
            catch (Exception ex)
            {
                this.m_Logger.LogError("DeleteAckMessageCode ERROR:" + ex.ToString());
                throw;
            }
            finally
            {
                // Releases only a lock this call acquired; with alreadyLocked true the caller
                // still owns it.
                if (alreadyLocked == false)
                {
                    this.m_AckMessageCodesLock.Release();
                }
            }
        }

        /// <summary>
        /// Check state of ack codes, old ones and perform changes to store
        /// </summary>
        private async void CheckOldCodesAndChangesToStore(Object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread for each 100 ms tick; the flag makes a tick do nothing
            // while an earlier run is unfinished.
            if (this.m_IsInProcess == false)
            {
                this.m_IsInProcess = true;
                try
                {
                    //prepare copy of items to delete
                    List<AckMessageCode> codesToSet = new List<AckMessageCode>();
                    List<AckMessageCode> codesToDel = new List<AckMessageCode>();
                    List<AckMessageCode> codesToUpd = new List<AckMessageCode>();
                    await this.m_AckMessageCodesLock.WaitAsync();
                    try
                    {
                        //delete expired codes
                        foreach (string acmName in this.m_AckMessageCodes.Where(x => x.Value.ValidTo < DateTime.UtcNow).Select(x => x.Key).ToArray())
                        {
                            this.m_Logger.LogInformation("AckCodeManager.CheckOldCodesAndChangesToStore -> code is not valid: " + acmName);
                            await RemoveAckMessageCode_Internal(acmName, true);
                        }

                        //copy items under lock
                        codesToSet.AddRange(this.m_AckMessageCodes_Store_ToSet);
                        codesToDel.AddRange(this.m_AckMessageCodes_Store_ToDelete);
                        codesToUpd.AddRange(this.m_AckMessageCodes_Store_ToValidToUpdate);

                        this.m_AckMessageCodes_Store_ToSet.Clear();
                        this.m_AckMessageCodes_Store_ToDelete.Clear();
                        this.m_AckMessageCodes_Store_ToValidToUpdate.Clear();
                    }
                    finally
                    {
                        this.m_AckMessageCodesLock.Release();
                    }

                    //execute ToSet
                    foreach (var acm in codesToSet)
                    {
                        foreach (IStore_AckCodeManager store in this.m_Stores)
                        {
                            try
                            {
                                await store.SetAckMessageCode(acm);
                            }
                            catch (Exception ex)
                            {
                                this.m_Logger.LogError("CheckOldCodesAndChangesToStore -> store.SetAckMessageCode ERROR: " + ex.ToString());
                            }
                        }
                    }

                    //execute ToDelete
                    foreach (var acm in codesToDel)
                    {
                        foreach (IStore_AckCodeManager store in this.m_Stores)
                        {
                            try
                            {
                                await store.DeleteAckMessageCode(acm);
                            }
                            catch (Exception ex)
                            {
                                this.m_Logger.LogError("CheckOldCodesAndChangesToStore -> store.DeleteAckMessageCode ERROR: " + ex.ToString());
                            }
                        }
                    }

                    //execute ToValidToUpdate
                    foreach (var acm in codesToUpd)
                    {
                        foreach (IStore_AckCodeManager store in this.m_Stores)
                        {
                            try
                            {
                                await store.UpdateAckMessageCodeValidTo(acm);
                            }
                            catch (Exception ex)
                            {
                                this.m_Logger.LogError("CheckOldCodesAndChangesToStore -> store.UpdateAckMessageCodeValidTo ERROR: " + ex.ToString());
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached by failures outside the per-store calls, such as a rejected
                    // RemoveIdentifier for an expired code.
                    this.m_Logger.LogError(ex, "CheckChangesToStore() -> New state was not saved to DB");
                }
                finally
                {
                    // Cleared in finally so that a failed run does not block every later tick.
                    this.m_IsInProcess = false;
                }
            }
        }

        /// <summary>
        /// Gets time of oldest Ack message code
        /// </summary>
        public async Task<DateTime?> GetOldestMessageCodeTime()
        {
            await this.m_AckMessageCodesLock.WaitAsync();
            try
            {
                if (this.m_AckMessageCodes.Count > 0)
                {
                    // Returns the smallest Created among current codes. Expired codes that the
                    // timer has not yet removed still count.
                    return this.m_AckMessageCodes.OrderBy(x => x.Value.Created).First().Value.Created;
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                this.m_AckMessageCodesLock.Release();
            }
        }

        /// <summary>
        /// Gets state 
        /// </summary>
        public Dictionary<string, double> GetPassiveRateData()
        {
            // Blocking Wait because this method is synchronous; it takes the same lock as the
            // async members.
            m_AckMessageCodesLock.Wait();
            try
            {
                Dictionary<string, double> stat = new Dictionary<string, double>();

                // The point count is the total minus the group count, so five codes with two for
                // whole groups give 2 and 3.
                int groupCodesCount = m_AckMessageCodes.Where(x => x.Value.IsCodeForWholeGroup == true).Count();
                DateTime nowTime = DateTime.UtcNow;
                stat.Add("AckCodes_CountTotal", m_AckMessageCodes.Count);
                stat.Add("AckCodes_CountForGroups", groupCodesCount);
                stat.Add("AckCodes_CountForPoints", m_AckMessageCodes.Count - groupCodesCount);
                // Ages are seconds since Created, measured against one shared nowTime, so codes
                // aged 10 s and 30 s give an average of 20 and a maximum of 30. An empty
                // dictionary reports 0 instead of letting Average and Max throw.
                stat.Add("AckCodes_AgeAverage", (m_AckMessageCodes.Count == 0) ? 0 : m_AckMessageCodes.Average(x => (nowTime - x.Value.Created).TotalSeconds));//current seconds in code (age)
                stat.Add("AckCodes_AgeMax", (m_AckMessageCodes.Count == 0) ? 0 : m_AckMessageCodes.Max(x => (nowTime - x.Value.Created).TotalSeconds));//current seconds in code (age)

                return stat;
            }
            finally
            {
                m_AckMessageCodesLock.Release();
            }
        }

        #region IDisposable Support
        /// <summary>
        /// Makes a second Dispose call return at once.
        /// </summary>
        private bool m_Disposed = false; // To detect redundant calls

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (m_Disposed)
            {
                return;
            }

            // Stopping and unsubscribing the timer means no further tick starts an expiry check or
            // flush; a tick already running is not awaited.
            if (disposing)
            {
                //stop timer
                this.m_Timer.Stop();
                this.m_Timer.Elapsed -= CheckOldCodesAndChangesToStore;
                this.m_Timer.Dispose();
                this.m_Timer = null;
            }
            
            m_Disposed = true;
        }
        #endregion
    }
}
