/*
 * Initializes every module the loader holds, one after another. While this runs, IsLoading is
 * true, and a modules-changed event brackets the run. An application-initialized event follows at
 * the end.
 */
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.Core.Extensions;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.ApplicationModel.Infrastructure
{
    public class ApiModuleLoader : ModuleLoader
    {
	public override async Task Initialize()
	{
	    // With no modules, IsLoading stays unchanged and no event is published, including the
	    // application-initialized one.
	    if ( Modules.Count () > 0 )
	    {
		IsLoading = true;

		await ApplicationEvents.ModulesChangedEvent.PublishAsync(true);
		foreach ( var module in Modules )
		{
		    module.Initialize();
		    Trace.TraceInformation("{0} module has initialized", module.GetType());
		}
		IsLoading = false;
		await ApplicationEvents.ModulesChangedEvent.PublishAsync(false);
		// Published only after every module's Initialize call has returned and the loading flag is
		// cleared.
		await ApplicationEvents.ApplicationInitializedEvent.PublishAsync(false);
	    }
	}

    }
}
