/*
 * Wraps a StateModel as the model StatusNetworkingGroupsView is built from.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
	public class StatusNetworkingGroup
	{
		public StateModel StateModel { get; private set; }
		public StatusNetworkingGroup(StateModel stateModel)
		{
			StateModel = stateModel;
		}
	}
}
