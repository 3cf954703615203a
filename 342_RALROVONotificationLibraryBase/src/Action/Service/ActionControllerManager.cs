/*
 * Finds action controllers by loading every .dll beside this assembly and creating each class that
 * implements IActionController, then keeps them in a dictionary keyed by each controller's GetKey
 * value. Initialize must run first, because it creates the lock, the dictionary and the logger
 * that every other method uses. After that, calls fan out to all registered controllers under one
 * lock: Start and Stop, the group-cleared notice, pings whose results are combined, and collection
 * of passive rate data. GetController looks up one controller by key, and can cast it to its
 * generic form for typed message data.
 */
using RALROVO.Domain2.ServerAccess;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.NotificationGate.ServerAccess;
using RALROVO.NotificationLibrary.Base.Action.Service;
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.Action.Acknowledge;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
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
        /// Guards m_Controllers, and every method except Initialize takes it. It is null until
        /// Initialize runs, so calling any other method earlier throws when the lock is taken.
        /// </summary>
        private object m_ControllersLock;
        /// <summary>
        /// Keys are the strings controllers return from GetKey, such as mail or push, and each key
        /// maps to at most one controller.
        /// </summary>
        private Dictionary<string, IActionController> m_Controllers;

        private ILogger m_Logger;

        public void Initialize(ILoggerFactory loggerFactory, IAudit audit, double readMessageInterval, double storeSynchroInterval, NotificationGateClient notificationGateClient, Domain2Client domain2Client, AuthRequest domain2Credentials, Func<IEnumerable<IConditionEvalCtxDataItem>, string, Task<bool>> requestToChangeCtxDataStateCallback, IEnumerable<IStore_ActionController> store, Action<string, string, double> requestToActiveRateControllerData, IAckCodeManager ackCodeManager, ActionControllerInitializer[] actionControllerInitializers)
        {
            m_ControllersLock = new object();
            m_Controllers = new Dictionary<string, IActionController>();
            m_Logger = loggerFactory.CreateLogger<ActionControllerManager>();

            // Only the top level of the folder holding this assembly is searched, so controllers
            // built into this library are found along with plugin files placed next to it.
            var executingAssembly = Assembly.GetExecutingAssembly();
            var executingFolder = Path.GetDirectoryName(executingAssembly.Location);
            var pluginFiles = Directory.GetFiles(executingFolder, "*.dll");
            foreach (var pluginFile in pluginFiles)
            {
                // A file that can't be loaded, or whose types can't be read, is logged and
                // skipped, and the scan moves on to the next file.
                try
                {
                    var assembly = Assembly.LoadFrom(pluginFile);

                    // Interface types are left out by IsClass, but abstract classes still match;
                    // creating one throws, is logged, and that type is skipped.
                    var types = (from t in assembly.GetTypes()
                                 where typeof(IActionController).IsAssignableFrom(t)
                                       && t.IsClass
                                 select t).ToArray();

                    foreach (Type iType in types)
                    {
                        try
                        {
                            // The type needs a public parameterless constructor; otherwise
                            // creation throws and the catch below skips it.
                            IActionController controller = (IActionController)Activator.CreateInstance(iType);

                            //  V nastavení mohu mít nastavení pro nějaký kanál, počáteční hodnoty apod
                            ActionControllerInitializer actionControllerInitializer = null;
                            // With no initializer array, or no entry whose Type equals the full
                            // type name, the controller gets null and falls back to its own
                            // defaults. When several entries match, the first one wins.
                            if (actionControllerInitializers != null)
                            {
                                actionControllerInitializer = actionControllerInitializers.FirstOrDefault(x => x.Type == iType.FullName);
                            }

                            controller.Initialize(loggerFactory, audit, readMessageInterval, storeSynchroInterval, notificationGateClient, domain2Client, domain2Credentials, requestToChangeCtxDataStateCallback, store, requestToActiveRateControllerData, ackCodeManager, actionControllerInitializer);
                            // Registered only after Initialize succeeds; a duplicate key makes Add
                            // throw and only that controller is dropped.
                            m_Controllers.Add(controller.GetKey(), controller);
                            m_Logger.LogInformation("Action controller instantiated: " + iType.Name);
                        }
                        catch (Exception ex)
                        {
                            m_Logger.LogError(ex, "Action controller could not be instantiated: " + iType.Name);
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_Logger?.LogError(string.Format("Problem with a plugin {0}: {1}", pluginFile, ex));
                }
            }
        }
        /// <summary>
        /// Every controller is pinged even after one fails, so each failure is logged. The results
        /// are ANDed: for example, true, false, true gives false with one error line. Each ping is
        /// waited on synchronously inside the lock, and with no controllers the result is true.
        /// </summary>
        public async Task<bool> Ping(bool pingToClientsInstantitedOutside)
        {
            bool result = true;
            lock (m_ControllersLock)
            {
                foreach (IActionController actionController in m_Controllers.Values)
                {
                    bool a = actionController.Ping(pingToClientsInstantitedOutside).Result;
                    result &= a;
                    if (!a)
                    {
                        m_Logger.LogError(string.Format("actionController.Ping return ERROR, controllerType = {0}", actionController.GetType()));
                    }
                }
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// An exception from one controller's Start ends the loop, so the remaining controllers are
        /// not started and the log line is not written; Stop and GroupCleared below behave the same
        /// way.
        /// </summary>
        public void StartAllControllers()
        {
            lock (m_ControllersLock)
            {
                foreach (IActionController actionController in m_Controllers.Values)
                {
                    actionController.Start();
                }
            }
            m_Logger.LogInformation("All controllers started");
        }

        public void StopAllControllers()
        {
            lock (m_ControllersLock)
            {
                foreach (IActionController actionController in m_Controllers.Values)
                {
                    actionController.Stop();
                }
            }
            m_Logger.LogInformation("All controllers stopped");
        }
        public void GroupClearedCallToAllControllers(ConditionEvalCtx conditionEvalContext)
        {
            lock (m_ControllersLock)
            {
                foreach (IActionController controller in m_Controllers.Values)
                {
                    controller.GroupCleared(conditionEvalContext);
                }
            }
            m_Logger.LogTrace("All controllers called event about group stop");
        }

        /// <summary>
        /// Flattens each controller's (name, value) pairs into (controller key, name, value). A
        /// controller that returns null, as the mail and push controllers do, adds nothing. For
        /// example, key x returning [(a, 1.5)] yields (x, a, 1.5).
        /// </summary>
        public List<Tuple<string, string, double>> GetPassiveRateControllerDataCallToAllControllers()
        {
            List<Tuple<string, string, double>> result = new List<Tuple<string, string, double>>();
            lock (m_ControllersLock)
            {
                foreach (IActionController controller in m_Controllers.Values)
                {
                    List<Tuple<string, double>> lcd = controller.GetPassiveRateControllerData();
                    if (lcd == null)
                    {
                        continue;
                    }
                    result.AddRange(lcd.Select(cd => new Tuple<string, string, double>(controller.GetKey(), cd.Item1, cd.Item2)));
                }
            }
            m_Logger.LogTrace("All controllers called event about GetPassiveRateControllerData");
            return result;
        }

        /// <summary>
        /// A missing key throws from the non-generic lookup. A present controller that doesn't
        /// implement IActionController&lt;T&gt; only logs a warning and returns null, so callers
        /// must check for null. The inner lock is taken on the same thread, and C# locks are
        /// reentrant.
        /// </summary>
        public IActionController<T> GetController<T>(string key)
        {
            lock (m_ControllersLock)
            {
                var controller = GetController(key) as IActionController<T>;
                if (controller == null)
                {
                    var ex = new Exception(string.Format("Controller is not convertible to generic: {0} -> {1}", key, typeof(T).Name));
                    m_Logger.LogWarning(ex, "");
                }
                return controller;
            }
        }

        /// <summary>
        /// When no controller is registered under the key, it logs a plain Exception carrying the
        /// key and then throws it.
        /// </summary>
        public IActionController GetController(string key)
        {
            lock (m_ControllersLock)
            {
                if (!m_Controllers.ContainsKey(key))
                {
                    var ex = new Exception("ControllerNotFound: " + key);
                    m_Logger.LogError(ex, "");
                    throw ex;
                }
                return m_Controllers[key];
            }
        }
    }
}
