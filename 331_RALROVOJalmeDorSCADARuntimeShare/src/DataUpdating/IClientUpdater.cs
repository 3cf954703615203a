/*
 * Updater contract that also exposes the client updates driver it works with.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating
{
	public interface IClientUpdater : IDataUpdater{


		IClientUpdatesDriver Driver {
			get;

		}


	}

		
}
