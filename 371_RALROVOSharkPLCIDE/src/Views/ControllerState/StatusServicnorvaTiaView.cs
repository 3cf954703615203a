/*
 * Hideable status view that wraps the StateModel and shows it under the translated name Services.
 */
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views.ControllerState
{
	public class StatusServicnorvaTiaView : StatusInfoViewBase<StateModel>, IHiddeable
	{
		public StatusServicnorvaTiaView(StatusServicnorvaTia model)
			: base(model.StateModel)
		{
			this.Name = GT._("Services");
		}
	}
}
