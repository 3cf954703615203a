/*
 * At construction, creates one SystemModule for each available description in every plugin library
 * held by the base set, calls ModuleLoaded on it and keeps it in a list. A module that fails to
 * create or load is reported to the server diagnostics and trace and the loop moves on. The other
 * methods fan a request out to the listed modules in that order: data introductions and rights
 * hash recounts go to each module, while new-version queries go only to modules that declare
 * matching item types.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.RemoteAccess;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Shared.Plugins.Modules
{
    public class SystemModules : PluginSet<SystemModuleDescription>
    {
        /// <summary>
        /// Order is plugin order, then module order within a plugin; it decides which modules fill
        /// the count first in new-version queries.
        /// </summary>
        private List<SystemModule> m_AllModules;

        public SystemModules(IServerEnvironment serverEnvironment, string pluginsPath)
            : base(serverEnvironment, pluginsPath)
        {
            m_AllModules = new List<SystemModule>();
            foreach (ModuleLibrary<SystemModuleDescription> plugin in m_Plugins)
            {
                foreach (SystemModuleDescription availableModule in plugin.AvailableModules)
                {
                    try
                    {
                        SystemModule systemModule = availableModule.CreateInstance();
                        // Added before ModuleLoaded runs, so a module whose ModuleLoaded throws is
                        // logged as failed yet stays in the list.
                        m_AllModules.Add(systemModule);
                        systemModule.ModuleLoaded(serverEnvironment);
                    }
                    catch (Exception ex)
                    {
                        // Diagnostics get only the message; the trace gets the full exception
                        // text.
                        serverEnvironment.DiagScada.AddError(string.Format("Loading SystemModule[{0}][{1}] failed. {2}", (object) plugin.Name, (object) availableModule.Name, (object) ex.Message));
                        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, string.Format("Loading SystemModule[{0}][{1}] failed. {2}", (object) plugin.Name, (object) availableModule.Name, (object) ex.ToString()));
                    }
                }
            }
        }

        public void CreateModuleDataIntroductions(
            string filter,
            List<IRalrovoSerializable> moduleIntros,
            GetProjectByPartsRequest.DataVersionItem[] versionItems,
            IServerEnvironment serverEnvironment,
            DataOperationContext dataOperationContext,
            ScadaConnectedPrincipalState principalState)
        {
            foreach (SystemModule allModule in m_AllModules)
                allModule.AddModuleDataIntroduction(filter, moduleIntros, versionItems, serverEnvironment, dataOperationContext, principalState);
        }

        public async Task<IEnumerable<GetNewVersionInfoResponseV3Item>> CreateResultForGetNewVersionItemsAsync(
            IEnumerable<GetNewVersionInfoRequestV3Item> newVersionRequestItems,
            int count,
            IServerEnvironment serverEnvironment,
            ScadaConnectedPrincipalState principalState)
        {
            List<GetNewVersionInfoResponseV3Item> result = new List<GetNewVersionInfoResponseV3Item>();
            foreach (SystemModule allModule in m_AllModules)
            {
                // A null list becomes empty, so the module matches no request items.
                string[] itemTypes = allModule.GetUniqueItemTypesForNewVersionInfo() ?? new string[0];
                // newVersionRequestItems must be non-null; the filter is lazy and is enumerated
                // again by Count and by the module.
                IEnumerable<GetNewVersionInfoRequestV3Item> source = newVersionRequestItems.Where<GetNewVersionInfoRequestV3Item>((Func<GetNewVersionInfoRequestV3Item, bool>) (x => ((IEnumerable<string>) itemTypes).Contains<string>(x.ItemType)));
                if (source.Count<GetNewVersionInfoRequestV3Item>() > 0)
                {
                    IEnumerable<GetNewVersionInfoResponseV3Item> versionItemsAsync = await allModule.GetNewVersionItemsAsync(source, count, serverEnvironment, principalState);
                    if (versionItemsAsync != null)
                    {
                        result.AddRange(versionItemsAsync);
                        // Stops asking further modules once the count is reached, but a single
                        // module may return more than asked.
                        if (result.Count >= count)
                            break;
                    }
                }
            }
            // E.g. count 5, modules returning 3 then 4 items: the loop stops at 7 and the first 5
            // are returned.
            if (result.Count > count)
                return (IEnumerable<GetNewVersionInfoResponseV3Item>) result.GetRange(0, count);
            return (IEnumerable<GetNewVersionInfoResponseV3Item>) result;
        }

        public void CallAllModulesForRecountUserRightsChangesHash(
            ScadaConnectedPrincipalState principalState,
            IServerEnvironment serverEnvironment)
        {
            // Modules are called in list order; an exception from one stops the loop and reaches
            // the caller.
            foreach (SystemModule allModule in m_AllModules)
                allModule.RecountUserRightsChangesHash(principalState, serverEnvironment);
        }
    }
}
