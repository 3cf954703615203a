/*
 * Routes a diagram copy request to the application's shared copy command instead of copying the
 * diagram content itself.
 */
using System.Windows;
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.Core.Utility;
using RALROVO.Diagrams.Graphs;
using RALROVO.ApplicationModel.Definitions.ActionBase;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.Diagrams.Wpf.ActionsCommon;
using RALROVO.Core.Text;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.Diagrams.Wpf.ActionsCommon.KeyboardActions;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Transactional;
using RALROVO.ApplicationModel.Definitions.Services;
using RALROVO.ApplicationModel.Definitions.Layout;
using RALROVO.ApplicationModel.Definitions.ActionBase.Interactive.Indication;
using RALROVO.ApplicationModel.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Actions
{
	public class CopyAction : AbstractDiagramAction, ICopyAction
	{
		#region ICopyAction Members

		public virtual void Copy(object clipboard, DependencyObject o)
		{
			// CheckAction runs first, so the action is checked against the target element before
			// the command is invoked.
			CheckAction(o);
			// The command gets a null parameter, and InvokeIfCan leaves it to the command's own
			// can-execute state to decide whether anything runs.
			BaseCommands.Copy.InvokeIfCan(null);
		}

		#endregion
	}
}
