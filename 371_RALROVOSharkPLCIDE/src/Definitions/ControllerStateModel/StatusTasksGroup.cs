/*
 * Wraps a StateModel as the model StatusTasksGroupView is built from.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
	public class StatusTasksGroup
	{
		public StateModel StateModel { get; private set; }
		public StatusTasksGroup(StateModel stateModel)
		{
			StateModel = stateModel;
		}
	}
}
