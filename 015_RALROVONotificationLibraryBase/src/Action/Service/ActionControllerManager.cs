/*
 * Loads action controllers by scanning every DLL in the directory of the executing assembly. Each
 * concrete class that implements IActionController is created and initialized with the same shared
 * dependencies, then registered under its GetKey value. After that, start, stop, ping,
 * group-cleared and passive-rate-data calls are fanned out over the registry under one lock, and
 * controllers are looked up by key. Initialize must run before any other method, because it
 * creates the lock object and the dictionary that every other method uses.
 */
using RALROVO.Domain2.ServerAccess;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.NotificationGate.ServerAccess;
using RALROVO.NotificationLibrary.Base.Action;
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.Action.Acknowledge;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Event;
using RALROVO.NotificationLibrary.Shared.Store;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace RALROVO.NotificationLibrary.Base.Action.Service
{
    public class ActionControllerManager : IActionControllerManager
    {
        /// <summary>
        /// Lock object that every method takes before touching m_Controllers, so the fan-out loops
        /// and the lookups run one at a time.
        /// </summary>
        private object m_ControllersLock;
        /// <summary>
        /// Registry keyed by each controller's GetKey value, such as "mail" or "push".
        /// </summary>
        private Dictionary<string, IActionController> m_Controllers;
        private ILogger m_Logger;

        public void Initialize (ILoggerFactory loggerFactory, Tuple<IAudit, string> auditWithCategory, double readMessageInterval, double storeSynchroInterval,
            NotificationGateClient notificationGateClient, Domain2Client domain2Client, AuthRequest domain2Credentials,
            Func<IEnumerable<IConditionEvalCtxDataItem>, string, Task<bool>> requestToChangeCtxDataStateCallback,
            IEnumerable<IStore_ActionController> store, Action<string, string, double> requestToActiveRateControllerData, IAckCodeManager ackCodeManager)
        {
            m_ControllersLock = new object();
            m_Controllers = new Dictionary<string, IActionController>();
            m_Logger = loggerFactory.CreateLogger<ActionControllerManager>();
            // Only the top-level directory is searched, because GetFiles is called without a
            // SearchOption, so DLLs in subfolders are never considered.
            foreach (var fileName in Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "*.dll"))
            {
                // A file that cannot be loaded (not a .NET assembly, type load error) is logged
                // and scanning moves on to the next file; a failing controller (constructor or
                // Initialize throwing, duplicate key) is logged and skipped without registering it.
                try
                {
                    // Reading the assembly name throws for files that are not .NET assemblies, and
                    // that is handled by the outer catch.
                    Assembly asm = Assembly.Load(AssemblyName.GetAssemblyName(fileName).FullName);
                    // Interfaces are excluded, but abstract classes are not, and
                    // Activator.CreateInstance throws on them or on types without a public
                    // parameterless constructor, skipping that type.
                    foreach (var item in asm.GetTypes().Where(x => typeof(IActionController).IsAssignableFrom(x) && x.IsClass).ToArray())
                    {
                        try
                        {
                            // Needs a public parameterless constructor, because no arguments are
                            // passed.
                            IActionController controller = (IActionController)Activator.CreateInstance(item);

                            // Every controller receives every dependency, and each keeps only the
                            // ones it needs; the mail and push controllers ignore the Domain2
                            // client, the store and the ack-code manager.
                            controller.Initialize(loggerFactory, auditWithCategory, readMessageInterval, storeSynchroInterval, notificationGateClient, domain2Client, domain2Credentials, requestToChangeCtxDataStateCallback, store, requestToActiveRateControllerData, ackCodeManager);

                            #region [Register controller]
                            // Registered only after Initialize succeeds; a second controller with an
                            // existing key makes Add throw and is dropped.
                            m_Controllers.Add(controller.GetKey(), controller);
                            #endregion

                            m_Logger.LogInformation("Action controller instantiated: " + item.Name);
                        }
                        catch (Exception ex)
                        {
                            m_Logger.LogError(ex, "Action controller could not be instantiated: " + item.Name);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logged at Debug level, whereas a controller that fails inside a loaded
                    // assembly is logged at Error level in the inner catch.
                    m_Logger.LogDebug(ex, "Assembly skipped while scanning for action controllers: " + fileName);
                }
            }
        }

        /// <summary>
        /// Returns the AND of all controller pings, or true when none are registered. Because
        /// &amp;= does not short-circuit, every controller is pinged even after one has returned
        /// false. Each ping is waited on synchronously while the lock is held.
        /// </summary>
        public async Task<bool> Ping(bool pingToClientsInstantitedOutside)
        {
            bool result = true;

            lock (m_ControllersLock)
            {
                foreach (var item in m_Controllers.Values)
                    result &= item.Ping(pingToClientsInstantitedOutside).Result;
            }

            return await Task.FromResult(result);
        }

        #region [IActionControllerManager methods]
        /// <summary>
        /// Starts the controllers in dictionary order. If one Start throws, the exception
        /// propagates, and the controllers after it are not started.
        /// </summary>
        public void StartAllControllers ()
        {
            lock (m_ControllersLock)
            {
                foreach (var item in m_Controllers.Values)
                    item.Start();
            }
            m_Logger.LogInformation("All controllers started");
        }
        public void StopAllControllers ()
        {
            lock (m_ControllersLock)
            {
                foreach (var item in m_Controllers.Values)
                    item.Stop();
            }
            m_Logger.LogInformation("All controllers stopped");
        }
        public void GroupClearedCallToAllControllers (ConditionEvalCtx conditionEvalContext)
        {
            lock (m_ControllersLock)
            {
                foreach (var item in m_Controllers.Values)
                    item.GroupCleared(conditionEvalContext);
            }
            m_Logger.LogTrace("All controllers called event about group stop");
        }
        /// <summary>
        /// Flattens each controller's (name, value) pairs into (controllerKey, name, value). For
        /// example, a controller "x" that returns [("Read", 12.5)] yields ("x", "Read", 12.5).
        /// Controllers that return null, as mail and push do, contribute nothing.
        /// </summary>
        public List<Tuple<string, string, double>> GetPassiveRateControllerDataCallToAllControllers ()
        {
            List<Tuple<string, string, double>> result = new List<Tuple<string, string, double>>();
            lock (m_ControllersLock)
            {
                foreach (var item in m_Controllers.Values)
                {
                    var data = item.GetPassiveRateControllerData();
                    if (data != null)
                        result.AddRange(data.Select(cd => new Tuple<string, string, double>(item.GetKey(), cd.Item1, cd.Item2)));
                }
            }
            m_Logger.LogTrace("All controllers called event about GetPassiveRateControllerData");
            return result;
        }

        /// <summary>
        /// The nested lock inside GetController(key) works because C# lock is re-entrant on the
        /// same thread. A missing key still throws. A key whose controller does not implement
        /// IActionController&lt;T&gt; logs a warning and returns null, so callers must check for
        /// null. For example, GetController&lt;ActionPushData&gt;("mail") returns null.
        /// </summary>
        public IActionController<T> GetController<T>(string key)
        {
            lock (m_ControllersLock)
            {
                var controller = GetController(key) as IActionController<T>;
                if (controller == null)
                {
                    Exception exc = new Exception(string.Format("Controller is not convertible to generic: {0} -> {1}", key, typeof(T).Name));
                    m_Logger.LogWarning(exc, "");
                }
                return controller;
            }
        }

        /// <summary>
        /// Keys are matched with the default case-sensitive string comparison. An unknown key is
        /// logged as an error and then thrown to the caller.
        /// </summary>
        public IActionController GetController(string key)
        {
            lock (m_ControllersLock)
            {
                if (!m_Controllers.ContainsKey(key))
                {
                    Exception exc = new Exception("ControllerNotFound: " + key);
                    m_Logger.LogError(exc, "");
                    throw exc;
                }
                return m_Controllers[key];
            }
        }
        #endregion
    }
}
