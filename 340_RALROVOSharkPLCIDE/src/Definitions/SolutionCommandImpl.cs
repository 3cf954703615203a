/*
 * Implements Close Solution as a compound command whose parts are the Prepare_0 step under
 * RC.When, Rebuild_1, and an async rebuild check; the command can always execute.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using System.Windows.Input;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    static class SolutionCommandImpl
    {
        [CommandImplementation]
        private static ICommand m_CloseSolutionCommandImplementation = CommandFactory.CreateCompound(SolutionCommands.CloseSolution,
            new CommandPartColl<object>
            {
                RC.When(CloseSolutionCommandContract.Prepare_0),
                CloseSolutionCommandContract.Rebuild_1,
                async (e) =>
                {
                    // The build runs only when the command has an uncancelled cancellation source,
                    // ProjectSave is set, and at least one project is listed.
                    if (CommandContext.Current.CancelationSource != null && !CommandContext.Current.CancelationSource.IsCancellationRequested && CloseSolutionCommandContract.ProjectSave && CloseSolutionCommandContract.Projects != null && CloseSolutionCommandContract.Projects.Length > 0)
                    {
                        var result = await BuildTask.ManyBundle.InvokeAsync(new BuildTaskParameters(CommandContext.CurrentToken), CloseSolutionCommandContract.Projects);

                        // A failed build cancels the close only when the command can be cancelled;
                        // the message is shown before cancellation is requested.
                        if (result.TaskBundle.OperationResult != TaskOperationResult.Succeeded && CommandContext.Current.HasCancel)
                        {
                            MessageBox.Show(GT._("Rebuild of solution failed!"), GT._("Closing solution"));
                            CommandContext.Current.CancelationSource.Cancel();
                        }
                    }
                }
            },
            e => true);
    }
}
