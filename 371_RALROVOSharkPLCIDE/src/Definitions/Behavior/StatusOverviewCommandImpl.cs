/*
 * Runs the GoTo command on trace entries. It acts only when the entry's item is a controller and
 * the entry's PLC-time flag is set. In that case it finds the first controller status view in any
 * region and re-activates it by switching IsActive off and then on. Whether the command is
 * available follows the solution-wide any-mode predicate.
 */
using System.Linq;
using System.Windows.Input;
using System.Windows;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Misc;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Target;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior
{
  using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;

  static class StatusOverviewCommandImpl
  {
    /// <summary>
    /// Flag stored on each trace entry and false by default. When it is false, GoTo leaves the
    /// views alone.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(CommonTraceEntryContent))]
    public static readonly PropertyDefinitionBase<bool> SystemStatus = PropertyDefinitions.DefineSimple("RALROVO.SharkPLC.IDE.DebugEngine.StatusOverView.GoTo.PlcUtcTime", false, null, PropertyFlags.Parcel);

    /// <summary>
    /// Ties BaseCommands.GoTo to CommonTraceEntryContent targets. The handler is async but awaits
    /// nothing.
    /// </summary>
    [CommandImplementation]
    static ICommand m_BaseGoToCommandImplementation = new RoutedCommandModel<CommonTraceEntryContent>(
        BaseCommands.GoTo,
        async (CommonTraceEntryContent trace) =>
        {
          if (!(trace.Item as Item).IsAnyItemOf("controller"))
           return;

          if (SystemStatus.Get(trace))
          {
          RALROVO.SharkPLC.IDE.Views.ControllerState.StatusView view = null;
			
          // Flattens the views of every region so the search covers all of them. The first
          // StatusView found wins.
          var np3 = GlobalContext.RegionManager.Regions.SelectMany(t => t.Views);
			    foreach (var V in np3)
          { 
			      if (V is Views.ControllerState.StatusView) {
				      view = (Views.ControllerState.StatusView) V;
            }
					
            if (view != null)
              break;
        }

          // Stays null when no region holds a status view, and then the command does nothing.
          IActivable restoreActivityMediator = view;
          if (restoreActivityMediator != null)
	        {
            // Setting false first makes the later true a real change, even when the view was
            // already active.
            restoreActivityMediator.IsActive = false;
            restoreActivityMediator.IsActive = true;
          }
          }
        },
        t => SolutionRules.GlobalSolutionCommandCanExecuteAnyModePredicate(t)
        );
  }
}
