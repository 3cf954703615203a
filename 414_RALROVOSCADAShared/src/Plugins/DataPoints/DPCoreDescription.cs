/*
 * Abstract plugin description base for modules that produce DPCore instances.
 */
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Shared.Plugins.DataPoints
{
	public abstract class DPCoreDescription : ModuleDescription<DPCore>
	{
		public DPCoreDescription( string name )
			: base( name )
		{
		}
	}
}
