/*
 * Adds an "Enocean special" entry under the specific part of the context menu that runs the
 * AttachSensorId command. The entry shows only when the predicate built from the selected contexts
 * holds.
 */
#region

using System;
using System.IO;
using System.Linq;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.Windows;
using System.Windows.Input;
using RALROVO.Core.Gettext;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
	static class MainMenu
	{
		/// <summary>
		/// True when the communication protocol on the item's parent is the Enocean protocol key;
		/// the cast requires every context to be a TreeModel.
		/// </summary>
		private static Func<object, bool> m_EnoceanProtocol = x =>
			ChannelProperties.CommunicationProtocol.Get(((TreeModel) x).Parent) == EnoceanProtocol.Key;

		/// <summary>
		/// The three parts are joined with &amp;, so the selection must be non-empty, every context
		/// must be a device, and every context's parent must use Enocean.
		/// </summary>
		private static MenuEnumerablePredicate pred =
			MenuPredicateExtensions.NotEmpty(PredicateSources.Contexts) &
				MenuPredicateExtensions.All(PredicateSources.Contexts, IsItem.Device) &
				MenuPredicateExtensions.All(PredicateSources.Contexts, m_EnoceanProtocol);

		[Menu(MenuType = MenuType.Context)]
		static readonly MenuPartDefinition m_Context_AttachSensorIdMenuItem = MenuPart.Define(
			MenuPath.Create(BaseMenuPaths.CM_Specific, "Enocean special"), EnoceanCommands.AttachSensorId,
			GT._("Enocean special"),
			pred);
    }
}
