/*
 * Hideable status view that wraps the group's StateModel and shows it under the translated name
 * Channels.
 */
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views.ControllerState
{
	public class StatusChannelsGroupView : StatusInfoViewBase<StateModel>, IHiddeable
	{
		public StatusChannelsGroupView(StatusChannelsGroup model)
			: base(model.StateModel)
		{
			this.Name = GT._("Channels");
		}
	}
}
