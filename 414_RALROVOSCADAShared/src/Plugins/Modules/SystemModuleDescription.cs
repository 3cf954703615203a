/*
 * SystemModules loads SystemModuleDescription plugins through PluginSet and creates each available
 * module once in its constructor, calling ModuleLoaded on each. Afterwards it passes
 * data-introduction, new-version and user-rights-hash calls to every created module in load order.
 * A module that fails to load is reported and the remaining modules still load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.Core.Rest.RemoteData;

namespace RALROVO.SCADA.Shared.Plugins.Modules
{
	public abstract class SystemModuleDescription : ModuleDescription<SystemModule>
	{
		public SystemModuleDescription( string name )
			: base( name )
		{
		}
	}

	public class SystemModules : PluginSet<SystemModuleDescription>
	{
		private List<SystemModule> m_AllModules;
		private Microsoft.Extensions.Logging.ILogger m_Logger;

		public SystemModules( ILoggerFactory loggerFactory, IServerEnvironment serverEnvironment, string pluginsPath )
			: base( loggerFactory, serverEnvironment, pluginsPath )
		{
			// The logger factory may be null, so logging below is skipped when there is no logger.
			m_Logger = loggerFactory?.CreateLogger<SystemModules>();

			m_AllModules = new List<SystemModule>();
			foreach( var module in m_Plugins )
			{
				foreach( var m in module.AvailableModules )
				{
					try
					{
						var plugin = m.CreateInstance();
						// A module is added before ModuleLoaded runs, so one whose ModuleLoaded
						// throws is still reported as failed but remains in the list and receives
						// later calls.
						m_AllModules.Add( plugin );
						plugin.ModuleLoaded( serverEnvironment );
					}
					catch( Exception ex )
					{
						// The error reaches the server diagnostics as the message only and the log
						// with the full exception.
						serverEnvironment.DiagScada.AddError( string.Format( "Loading SystemModule[{0}][{1}] failed. {2}", module.Name, m.Name, ex.Message ) );
						m_Logger?.LogError( string.Format( "Loading SystemModule[{0}][{1}] failed. {2}", module.Name, m.Name, ex.ToString() ) );
					}
				}
			}
		}

		public void CreateModuleDataIntroductions( string filter, List<IRalrovoSerializable> moduleIntros, GetProjectByPartsRequest.DataVersionItem[] versionItems,
			IServerEnvironment serverEnvironment, DataOperationContext dataOperationContext, ScadaConnectedPrincipalState principalState )
		{
			// All modules append to the same moduleIntros list in load order.
			foreach( var module in m_AllModules )
				module.AddModuleDataIntroduction( filter, moduleIntros, versionItems, serverEnvironment, dataOperationContext, principalState );
		}

		public async Task<IEnumerable<GetNewVersionInfoResponseV3Item>> CreateResultForGetNewVersionItemsAsync( IEnumerable<GetNewVersionInfoRequestV3Item> newVersionRequestItems,
			int count, IServerEnvironment serverEnvironment, ScadaConnectedPrincipalState principalState )
		{
			var result = new List<GetNewVersionInfoResponseV3Item>();
			foreach( var module in m_AllModules )
			{
				// A module that returns null types is treated as handling none and is skipped.
				var itemTypes = module.GetUniqueItemTypesForNewVersionInfo() ?? new string[0];
				var currentRequestItems = newVersionRequestItems.Where( x => itemTypes.Contains( x.ItemType ) );
				// Modules get only the request items whose ItemType they declared, and a module
				// with no matching items is not called.
				if( currentRequestItems.Count() > 0 )
				{
					var response = await module.GetNewVersionItemsAsync( currentRequestItems, count, serverEnvironment, principalState );
					if( response != null )
					{
						result.AddRange( response );
						// Stops asking further modules once count items are collected. The last
						// response can push past count; for example, with count 10, responses of 6
						// and 7 give 13, and the result is then cut to 10.
						if( result.Count >= count )
							break;
					}
				}
			}
			// With count 0, the first non-null response ends the loop and the result is empty.
			return result.Count > count ? result.GetRange( 0, count ) : result;
		}

		public void CallAllModulesForRecountUserRightsChangesHash( ScadaConnectedPrincipalState principalState, IServerEnvironment serverEnvironment )
		{
			foreach( var module in m_AllModules )
				module.RecountUserRightsChangesHash( principalState, serverEnvironment );
		}
	}
}
