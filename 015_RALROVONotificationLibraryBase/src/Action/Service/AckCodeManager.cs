/*
 * Keeps acknowledgement codes in memory, keyed by their code string, and pairs each code with a
 * notification group and, optionally, one context data item. Codes are made on demand from
 * identifiers issued by the notification gate and released back to the gate when removed. Lookups,
 * creation, removal and text scanning all go through one single-slot semaphore. New and removed
 * entries are queued rather than written at once. A 100 ms timer purges expired codes and then
 * flushes those queues to every configured store outside the lock. The map is first filled from
 * those stores in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.Extensions.Logging;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.Domain2.ServerAccess;
using RALROVO.Domain2.Shared;
using RALROVO.NotificationGate.ServerAccess;
using RALROVO.NotificationGate.Shared.RemoteData;
using RALROVO.NotificationLibrary.Shared.Action.Acknowledge;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Event;
using RALROVO.NotificationLibrary.Shared.Store;
using RALROVO.StatServer.Shared;
using Timer = System.Timers.Timer;

namespace RALROVO.NotificationLibrary.Base.Action.Service
{
    public class AckCodeManager : IAckCodeManager, IDisposable
    {

        /// <summary>
        /// Prefix put before the gate identifier for a code that covers a whole group, chosen when
        /// no data item id is given.
        /// </summary>
        public const string CodePrefixGroup = "s";
        /// <summary>
        /// Prefix put before the gate identifier for a code tied to a single context data item.
        /// </summary>
        public const string CodePrefixPoint = "i";


        private bool m_Disposed;

        /// <summary>
        /// Map from full code string, such as "s42", to its entry; read and changed only while
        /// m_AckMessageCodesLock is held.
        /// </summary>
        private Dictionary<string, AckMessageCode> m_AckMessageCodes;
        /// <summary>
        /// Entries created since the last timer tick, waiting to be written to every store;
        /// CheckOldCodesAndChangesToStore drains and clears it.
        /// </summary>
        List<AckMessageCode> m_AckMessageCodes_Store_ToSet;
        /// <summary>
        /// Entries removed since the last timer tick, waiting to be deleted from every store;
        /// drained and cleared together with the set queue.
        /// </summary>
        List<AckMessageCode> m_AckMessageCodes_Store_ToDelete;
        /// <summary>
        /// Guards the map and both queues; with one slot it is not reentrant, which is why removal
        /// takes an alreadyLocked flag.
        /// </summary>
        private SemaphoreSlim m_AckMessageCodesLock;

        private ILogger m_Logger;
        private NotificationGateClient m_NotificationGateClient;
        private CancellationToken m_CancellationToken;

        IEnumerable<IStore_AckCodeManager> m_Stores;
        Func<Guid, ConditionEvalCtx> m_ConditionEvalCtxGetterByGroupId;

        Timer m_Timer;
        /// <summary>
        /// Set while a tick runs, so overlapping ticks return at once instead of piling up behind
        /// the lock.
        /// </summary>
        volatile bool m_IsInProcess;
        /// <summary>
        /// Lifetime added to UtcNow when a new code is made; once ValidTo passes, the timer removes
        /// the code.
        /// </summary>
        TimeSpan m_AckCodeValidTo_WhenCreateNew;


        /// <summary>
        /// Blocks on each store's load while constructing, then starts the timer, so the map is
        /// filled before the first tick can purge or flush.
        /// </summary>
        public AckCodeManager(ILoggerFactory loggerFactory, Tuple<IAudit, string> auditWithCategory, NotificationGateClient notificationGateClient, IEnumerable<IStore_AckCodeManager> store, CancellationToken applicationStoppingToken, TimeSpan ackCodeValidTo_WhenCreateNew, Func<Guid, ConditionEvalCtx> conditionEvalCtxGetterByGroupId)
        {
            m_AckMessageCodes = new Dictionary<string, AckMessageCode>();
            m_AckMessageCodes_Store_ToSet = new List<AckMessageCode>();
            m_AckMessageCodes_Store_ToDelete = new List<AckMessageCode>();
            m_AckMessageCodesLock = new SemaphoreSlim(1, 1);

            m_Logger = loggerFactory?.CreateLogger<AckCodeManager>();
            m_Stores = store;
            m_NotificationGateClient = notificationGateClient;
            m_CancellationToken = applicationStoppingToken;
            m_AckCodeValidTo_WhenCreateNew = ackCodeValidTo_WhenCreateNew;

            m_ConditionEvalCtxGetterByGroupId = conditionEvalCtxGetterByGroupId;

            // Stores are read in order; when two stores hold the same code, the entry from the
            // later store wins.
            foreach (var store2 in m_Stores)
            {
                foreach (var code in store2.GetAckMessageCodes().Result)
                {
                    m_AckMessageCodes[code.Code] = code;
                }
            }


            // Auto-resetting timer that fires every 100 ms; each tick purges expired codes and
            // pushes queued changes to the stores.
            m_Timer = new Timer();
            m_Timer.AutoReset = true;
            m_Timer.Interval = 100; //ms
            m_Timer.Elapsed += CheckOldCodesAndChangesToStore;
            m_Timer.Start();
        }


        /// <summary>
        /// Group name sent with every identifier request and release, so the gate keeps this
        /// manager's identifiers in their own set.
        /// </summary>
        public string IdentifierGroup { get { return "NotificationLibrary.AckCodeManager"; } }

        /// <summary>
        /// Exact lookup on the full code including its prefix; returns null for an unknown code,
        /// otherwise Copy() of the stored entry.
        /// </summary>
        public async Task<AckMessageCode> GetAckMessageCode(string code)
        {
            await m_AckMessageCodesLock.WaitAsync();
            try
            {
                if (m_AckMessageCodes.ContainsKey(code))
                    return m_AckMessageCodes[code].Copy();
                return null;
            }
            finally
            {
                m_AckMessageCodesLock.Release();
            }
        }

        /// <summary>
        /// Get-or-create: returns Copy() of the first entry matching both group and item id, where
        /// a null item id matches only an entry whose item id is also null. Otherwise it asks the
        /// gate for a new identifier and registers it. The lock is held across the remote call, so
        /// other callers wait meanwhile.
        /// </summary>
        public async Task<AckMessageCode> GetAckMessageCode(Guid groupId, string conditionEvalCtxDataItemId, string conditionEvalCtxDataKey_WhenCreateNew)
        {
            await m_AckMessageCodesLock.WaitAsync();
            try
            {
                var ack = m_AckMessageCodes.FirstOrDefault(x => x.Value.GroupId == groupId && x.Value.ConditionEvalCtxDataItemId == conditionEvalCtxDataItemId).Value;
                if (ack != null)
                {
                    return ack.Copy();
                }
                else
                {
                    // For example, with a lifetime of 30 minutes, a code made at 10:00 UTC gets
                    // ValidTo 10:30. The gate is sent 11:30 because of the added hour below.
                    var validTo = DateTime.UtcNow.Add(m_AckCodeValidTo_WhenCreateNew);
                    m_Logger.LogTrace($"AckCodeManager.GetAckMessageCode -> going to generate new code for groupId={groupId},conditionEvalCtxDataItemId={conditionEvalCtxDataItemId?.ToString() ?? "NULL"},validTo={validTo}");
                    var getIdentifierResponse = await m_NotificationGateClient.GetIdentifier(new GlobalRequest<GetIdentifierRequest>(new CommonRequest(), new GetIdentifierRequest()
                    {
                        Group = this.IdentifierGroup,
                        IdentifierType = (int)M2KBufferedStoreIdentifierType.INTS4,
                        ValidTo = validTo.AddHours(1), //DB hodnota je omezena DATETIME, která nemá ms, proto pri generovani je vhodne k hodnote pridat na volani source REST api, protože pri dalším zpracování dochází ke zkrácení
                    }));
                    // A failed or empty response throws before anything is added, so the map and
                    // queues stay as they were; the catch below logs it and rethrows.
                    if (getIdentifierResponse == null || getIdentifierResponse.Result == null)
                        throw new Exception($"GetIdentifier response return Result=null");
                    if (getIdentifierResponse.Result.Code != 0)
                        throw new Exception($"GetIdentifier response return errorCode: {getIdentifierResponse.Result}");

                    // The code is the prefix plus the identifier: a null item id and identifier 42
                    // give "s42", otherwise "i42". The data key is set only here, so an existing
                    // entry keeps the key it was created with.
                    ack = new AckMessageCode()
                    {
                        Code = $"{(conditionEvalCtxDataItemId == null ? CodePrefixGroup : CodePrefixPoint)}{getIdentifierResponse.Data.Identifier}",
                        CodeId = getIdentifierResponse.Data.Identifier,
                        GroupId = groupId,
                        ConditionEvalCtxDataKey = conditionEvalCtxDataKey_WhenCreateNew,
                        ConditionEvalCtxDataItemId = conditionEvalCtxDataItemId,
                        Created = DateTime.UtcNow,
                        ValidTo = validTo
                    };

                    // The map and the store queue each get their own Copy(), and the caller
                    // receives the instance built above.
                    m_AckMessageCodes[ack.Code] = ack.Copy();
                    m_AckMessageCodes_Store_ToSet.Add(ack.Copy());

                    m_Logger.LogTrace($"AckCodeManager.GetAckMessageCode -> generated new code {ack} for groupId={groupId},conditionEvalCtxDataItemId={conditionEvalCtxDataItemId?.ToString() ?? "NULL"},validTo={validTo}");

                    return ack;
                }
            }
            catch (Exception ex)
            {
                m_Logger?.LogError("GetAckMessageCode ERROR:" + ex.ToString());
                throw;
            }
            finally
            {
                m_AckMessageCodesLock.Release();
            }
        }

        //parsuje string o poslaného elementu na inicialní, který obsahuje ack codes
        public async Task<IEnumerable<Tuple<AckMessageCode, IEnumerable<IConditionEvalCtxDataItem>>>> GetAckMessageCodesFoundInString(string inputString)
        {
            // Scans the text for group-prefixed codes, then point-prefixed ones, and pairs each
            // known code with the context items it would acknowledge.
            await m_AckMessageCodesLock.WaitAsync();
            try
            {
                var runtimeCodes = new List<AckMessageCode>();
                runtimeCodes.AddRange(GetAckMessageCodesFoundInString_INTERNAL_NeedToLock(inputString, CodePrefixGroup));
                runtimeCodes.AddRange(GetAckMessageCodesFoundInString_INTERNAL_NeedToLock(inputString, CodePrefixPoint));
                return runtimeCodes.Select(x =>
                {
                    List<IConditionEvalCtxDataItem> ctxDataItemsCopy = null;
                    // When the getter returns null for the group, the pair carries a null item
                    // list rather than an empty one.
                    var evalCtx = m_ConditionEvalCtxGetterByGroupId.Invoke(x.GroupId);
                    if (evalCtx != null)
                    {
                        ctxDataItemsCopy = new List<IConditionEvalCtxDataItem>();

                        OperationReport result = evalCtx.EnumerateContextDataInUpgradableLock(x.ConditionEvalCtxDataKey,
                            (evalCtxDataLock, condEvalCtxData) =>
                            {
                                if (condEvalCtxData != null)
                                {
                                    Predicate<IConditionEvalCtxDataItem> predicate = null;
                                    // Point codes keep only items whose GetId() equals the stored
                                    // item id; group codes pass a null predicate.
                                    if (!x.IsCodeForWholeGroup)
                                    {
                                        predicate = item =>
                                        {
                                            return item.GetId() == x.ConditionEvalCtxDataItemId;
                                        };
                                    }

                                    ctxDataItemsCopy.AddRange(condEvalCtxData.GetItemsCopyToAcknowledgeInReadLock(predicate));
                                }
                            });

                        // A non-success report is only logged; the tuple is still returned with
                        // whatever items were gathered.
                        if (result.ResultCodeType != Shared.Data.ResultCodeType.Success)
                            m_Logger.LogError($"GetAckMessageCodesFoundInString ERROR: groupId={x.GroupId}, key={x.ConditionEvalCtxDataKey}, itemId={x.ConditionEvalCtxDataItemId}, code={x.Code}");

                    }
                    return new Tuple<AckMessageCode, IEnumerable<IConditionEvalCtxDataItem>>(x.Copy(), ctxDataItemsCopy);

                });
            }
            finally
            {
                m_AckMessageCodesLock.Release();
            }
        }

        /// <summary>
        /// Takes the lock itself through the internal method, so it must not be called while the
        /// lock is held.
        /// </summary>
        public async Task RemoveAckMessageCode(string code)
        {
            await this.RemoveAckMessageCode_Internal(code, false);
        }

        /// <summary>
        /// Removes every entry matching the group and item id. The lock is held here, so the inner
        /// calls pass alreadyLocked = true, because waiting again on the single-slot semaphore
        /// would never finish.
        /// </summary>
        public async Task RemoveAckMessageCode(Guid groupId, string conditionEvalCtxDataItemId)
        {
            await m_AckMessageCodesLock.WaitAsync();
            try
            {
                var codesToRemove = this.m_AckMessageCodes.Where(x => x.Value.GroupId == groupId && x.Value.ConditionEvalCtxDataItemId == conditionEvalCtxDataItemId).Select(x => x.Value.Code);
                m_Logger.LogTrace($"AckCodeManager.RemoveAckMessageCode -> remove code called for groupId={groupId} and conditionEvalCtxDataItemId={conditionEvalCtxDataItemId?.ToString() ?? "NULL"}, codes will be removed in count={codesToRemove.Count()}");
                // ToArray fixes the list of codes first, because codesToRemove is a lazy query
                // over the dictionary being changed.
                foreach (var code in codesToRemove.ToArray())
                    await this.RemoveAckMessageCode_Internal(code, true);
            }
            finally
            {
                m_AckMessageCodesLock.Release();
            }
        }

        /// <summary>
        /// Caller must hold the lock. Each code runs from a prefix match to the next ';', ',' or
        /// space, or to the end of the string. For example, "ok S123;i45" with prefix "s" yields
        /// "s123", and with prefix "i" yields "i45".
        /// </summary>
        private IEnumerable<AckMessageCode> GetAckMessageCodesFoundInString_INTERNAL_NeedToLock(string inputString, string codePrefix)
        {
            List<string> temp = new List<string>();
            int idx = 0;
            // The search ignores case, so "s" also matches "S" and letters inside ordinary words
            // such as "Thanks"; fragments like that are dropped later because they are not in the
            // map.
            int startIdx = inputString.IndexOf(codePrefix, idx, StringComparison.InvariantCultureIgnoreCase);
            while (startIdx >= 0)
            {
                string code = "";
                idx = startIdx;
                for (; idx < inputString.Length; idx++)
                {
                    bool endFound = false;
                    switch (inputString[idx])
                    {
                        case ';':
                        case ',':
                        case ' ':
                            endFound = true;
                            // Steps past the delimiter so the next search starts after it.
                            idx++; // skip also whitespace or ';'
                            break;
                    }
                    if (endFound)
                        break;

                    code += inputString[idx];
                }
                m_Logger.LogTrace($"code found: {code}");
                if (!string.IsNullOrEmpty(code))
                    temp.Add(codePrefix + code.Substring(Math.Min(codePrefix.Length, code.Length)));

                // Math.Min keeps the start index within the string when the scan reached the end.
                startIdx = inputString.IndexOf(codePrefix, Math.Min(idx, inputString.Length), StringComparison.InvariantCultureIgnoreCase);
            }



            // Returns the stored entries themselves, not copies, evaluated lazily; unknown codes
            // are logged as warnings and filtered out.
            return temp.Select(parsedCode =>
            {
                if (m_AckMessageCodes.ContainsKey(parsedCode))
                {
                    var temp2 = m_AckMessageCodes[parsedCode];
                    return temp2;
                }
                else
                {
                    m_Logger.LogWarning($"code not found in internal DB: {parsedCode}");
                    return null;
                }
            }).Where(x => x != null);

        }

        /// <summary>
        /// alreadyLocked is true when the caller already holds m_AckMessageCodesLock, and then the
        /// lock is neither taken nor released here.
        /// </summary>
        private async Task RemoveAckMessageCode_Internal(string code, bool alreadyLocked)
        {
            if (!alreadyLocked)
                await m_AckMessageCodesLock.WaitAsync();
            try
            {
                if (m_AckMessageCodes.ContainsKey(code))
                {
                    m_Logger.LogTrace("AckCodeManager.RemoveAckMessageCode -> remove code called: " + code);

                    var codeId = m_AckMessageCodes[code].CodeId;
                    // The entry is queued for store deletion and dropped from the map before the
                    // gate call. If the gate call fails or throws, the local removal stays in
                    // effect and the error is logged and rethrown.
                    m_AckMessageCodes_Store_ToDelete.Add(m_AckMessageCodes[code].Copy());
                    m_AckMessageCodes.Remove(code);
                    
                    var removeIdentifierResponse = await m_NotificationGateClient.RemoveIdentifier(new GlobalRequest<RemoveIdentifierRequest>(new CommonRequest(), new RemoveIdentifierRequest()
                    {
                        Group = this.IdentifierGroup,
                        Identifier = codeId
                    }));
                    m_Logger.LogInformation("AckCodeManager.RemoveAckMessageCode -> code removed: " + code);

                    if (removeIdentifierResponse == null || removeIdentifierResponse.Result == null)
                        throw new Exception($"RemoveIdentifier response return Result=null");
                    if (removeIdentifierResponse.Result.Code != 0)
                        throw new Exception($"RemoveIdentifier response return errorCode: {removeIdentifierResponse.Result}");

                    m_Logger.LogTrace("AckCodeManager.RemoveAckMessageCode -> code deregistered: " + code);
                }
                else
                {
                    m_Logger.LogWarning("AckCodeManager.RemoveAckMessageCode -> code not found: " + code);
                }
            }
            catch (Exception ex)
            {
                m_Logger?.LogError("DeleteAckMessageCode ERROR:" + ex.ToString());
                throw;
            }
            finally
            {
                if (!alreadyLocked)
                    m_AckMessageCodesLock.Release();
            }
        }


        /// <summary>
        /// Handles timer ticks; as an async void handler, it catches its own exceptions. Expired
        /// codes are removed and the queues are moved into locals under the lock, then store writes
        /// run after the lock is released, so lookups are not held up by store I/O.
        /// </summary>
        private async void CheckOldCodesAndChangesToStore(object sender, ElapsedEventArgs e)
        {
            if (!m_IsInProcess)
            {
                m_IsInProcess = true;
                try
                {
                    List<AckMessageCode> codesToSet = new List<AckMessageCode>();
                    List<AckMessageCode> codesToDel = new List<AckMessageCode>();
                    await m_AckMessageCodesLock.WaitAsync();
                    try
                    {
                        // Compares ValidTo with the current UtcNow; a code whose ValidTo equals
                        // now stays until a later tick. If one removal throws, the rest of this
                        // tick is skipped and the outer catch logs it, leaving the queues for the
                        // next tick.
                        foreach (var codeToRemove in m_AckMessageCodes.Where(x => x.Value.ValidTo < DateTime.UtcNow).Select(x => x.Key).ToArray())
                        {
                            m_Logger.LogInformation("AckCodeManager.CheckOldCodesAndChangesToStore -> code is not valid: " + codeToRemove);
                            await RemoveAckMessageCode_Internal(codeToRemove, true);
                        }

                        codesToSet.AddRange(m_AckMessageCodes_Store_ToSet);
                        codesToDel.AddRange(m_AckMessageCodes_Store_ToDelete);

                        m_AckMessageCodes_Store_ToSet.Clear();
                        m_AckMessageCodes_Store_ToDelete.Clear();
                    }
                    finally
                    {
                        m_AckMessageCodesLock.Release();
                    }

                    // Each queued change goes to every store. A failing store is only logged, and
                    // the change is not retried because the queue was already cleared.
                    foreach (var amc in codesToSet)
                    {
                        foreach (var store in m_Stores)
                        {
                            try
                            {
                                await store.SetAckMessageCode(amc);
                            }
                            catch (Exception exc)
                            {
                                m_Logger?.LogError("CheckOldCodesAndChangesToStore -> store.SetAckMessageCode ERROR: " + exc.ToString());
                            }
                        }
                    }

                    // Deletes run after sets, so a code created and removed between two ticks is
                    // first written to each store and then deleted.
                    foreach (var amc in codesToDel)
                    {
                        foreach (var store in m_Stores)
                        {
                            try
                            {
                                await store.DeleteAckMessageCode(amc);
                            }
                            catch (Exception exc)
                            {
                                m_Logger?.LogError("CheckOldCodesAndChangesToStore -> store.DeleteAckMessageCode ERROR: " + exc.ToString());
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_Logger.LogError(ex, "CheckChangesToStore() -> New state was not saved to DB");
                }
                finally
                {
                    m_IsInProcess = false;
                }
            }
        }

        /// <summary>
        /// Returns the earliest Created time across all codes, or null when there are none.
        /// </summary>
        public async Task<DateTime?> GetOldestMessageCodeTime()
        {
            await m_AckMessageCodesLock.WaitAsync();
            try
            {
                if (m_AckMessageCodes.Count > 0)
                {
                    var code = m_AckMessageCodes.OrderBy(x => x.Value.Created).First();
                    return code.Value.Created;
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                m_AckMessageCodesLock.Release();
            }
        }

        /// <summary>
        /// Waits on the lock synchronously. Ages are in seconds measured from one UtcNow: codes
        /// created 10 s and 30 s ago give an average of 20 and a max of 30. An empty map reports
        /// zeros.
        /// </summary>
        public Dictionary<string, double> GetPassiveRateData()
        {
            m_AckMessageCodesLock.Wait();
            try
            {
                Dictionary<string, double> rateData = new Dictionary<string, double>();
                int c_forGroup = m_AckMessageCodes.Where(x => x.Value.IsCodeForWholeGroup).Count();
                var utc = DateTime.UtcNow;
                rateData.Add("AckCodes_CountTotal", m_AckMessageCodes.Count);
                rateData.Add("AckCodes_CountForGroups", c_forGroup);
                // Point-code count is derived as the total minus the whole-group count.
                rateData.Add("AckCodes_CountForPoints", m_AckMessageCodes.Count - c_forGroup);
                rateData.Add("AckCodes_AgeAverage", m_AckMessageCodes.Count > 0 ? m_AckMessageCodes.Average(x => (utc - x.Value.Created).TotalSeconds) : 0);
                rateData.Add("AckCodes_AgeMax", m_AckMessageCodes.Count > 0 ? m_AckMessageCodes.Max(x => (utc - x.Value.Created).TotalSeconds) : 0);
                return rateData;
            }
            finally
            {
                m_AckMessageCodesLock.Release();
            }
        }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A repeated call returns at once. Only a disposing call stops the timer, and it unhooks
        /// the handler before disposing so no further ticks reach this instance.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_Disposed)
                return;

            if (disposing)
            {
                m_Timer.Stop();
                m_Timer.Elapsed -= CheckOldCodesAndChangesToStore;
                m_Timer.Dispose();
                m_Timer = null;
            }
            m_Disposed = true;
        }
        #endregion
    }
}
