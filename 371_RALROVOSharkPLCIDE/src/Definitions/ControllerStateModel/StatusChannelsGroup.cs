/*
 * Wraps a StateModel as the model StatusChannelsGroupView is built from.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
	public class StatusChannelsGroup
	{
		public StateModel StateModel { get; private set; }
		public StatusChannelsGroup(StateModel stateModel)
		{
			StateModel = stateModel;
		}
	}
}
