/*
 * Wraps a StateModel as the model StatusServicnorvaTiaView is built from.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
	public class StatusServicnorvaTia
	{
		public StateModel StateModel { get; private set; }
		public StatusServicnorvaTia(StateModel stateModel)
		{
			StateModel = stateModel;
		}
	}
}
