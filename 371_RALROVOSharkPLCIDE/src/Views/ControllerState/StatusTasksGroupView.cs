/*
 * Hideable status view that wraps the StateModel and shows it under the translated name Tasks.
 */
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views.ControllerState
{
	public class StatusTasksGroupView : StatusInfoViewBase<StateModel>, IHiddeable
	{
		public StatusTasksGroupView(StatusTasksGroup model)
			: base(model.StateModel)
		{
			this.Name = GT._("Tasks");
		}
	}
}
