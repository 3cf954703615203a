/*
 * Defines the TimeSetup controller command for a StateModel. Running it shows the time setup
 * dialog, then passes the dialog's two results and the model's controller to TimeSetupTask under
 * the current command token. The command is enabled in an internal command context, or when no
 * other command is active.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class StatusViewCommandImpl
    {
        /// <summary>
        /// The global command manager is read once, when the type is initialised, and the enable
        /// predicate reuses it on every check.
        /// </summary>
        private static CommandManager cm = GlobalContext.CommandManager;

        [ItemDefinition, Definition(typeof(StateModel))]
        private static IDefinitionChunk m_TimeSetupCommandImplementation =
            ItemCommandDefinition.Create<StateModel, object>(
                ControllerCommands.TimeSetup,
                async (stateModel, par) =>
                {
                    // The dialog's result is a pair, and both of its items feed the task call
                    // below.
                    var result = await new TimeSetup()
                        .ShowAsync(GT._("Time setup"))
                        .OnResult();

                    // Item2 is negated before it is passed on, and the controller comes from the
                    // state model the command was invoked on.
                    await TimeSetupTask.Bundle.InvokeAsync(CommandContext.CurrentToken,
                        stateModel.Controller, !result.Item2, result.Item1);
                },
                (x, par) => cm.IsInternalContext() || !cm.IsActiveAnyCommand());

    }
}
