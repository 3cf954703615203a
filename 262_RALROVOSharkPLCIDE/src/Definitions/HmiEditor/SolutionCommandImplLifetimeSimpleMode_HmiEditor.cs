/*
 * Adds a step to the NewSolution command that puts an HMI project into the newly created solution
 * when it is in simple mode. The compound command's parts start after the CreateSolution
 * rendezvous. The HmiEditorSolutionAdditions part does the work.
 * HmiEditorSolutionAdditionsFinished and then CreateSolutionFinished follow, each gated by RC.When
 * on the rendezvous before it, so later steps see the added project.
 */
using System;
using System.IO;
using System.Windows.Input;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor 
{
    /// <summary>
    /// SolutionCommandImplementationLifetime for IDE HmiEditor
    /// </summary>    
    static class SolutionCommandImplLifetimeSimpleMode_HmiEditor
    {
        /// <summary>
        /// Public rendezvous points that mark the start and end of the HMI additions within the
        /// NewSolution sequence.
        /// </summary>
        public static readonly RC.Rendezvous HmiEditorSolutionAdditions = RC.Get(@"HmiEditorSolutionAdditions");
        public static readonly RC.Rendezvous HmiEditorSolutionAdditionsFinished = RC.Get(@"HmiEditorSolutionAdditionsFinished");

        [CommandImplementation]
        static ICommand m_NewSolutionCommandImplementation = CommandFactory.CreateCompound
        (
            SolutionCommands.NewSolution,

            new CommandPartColl<object>
            {
                RC.When(NewSolutionCommandContract.CreateSolution),

                HmiEditorSolutionAdditions,
                (Action<object>)((x)=>
                {
                    // If the creation has been cancelled, the action returns without adding
                    // anything.
                    if (!CommandContext.Current.CancelationSource.IsCancellationRequested)
                    {
                        // Only simple-mode solutions get an HMI project; a missing SimpleMode
                        // result defaults to false.
                        if (NewSolutionCommandContract.GetResult(@"SimpleMode", false))
                        {
                            var script = NewSolutionCommandContract.GetResult<SolutionCreationInfo>(@"SolutionCreationInfo", null);
                            var solution = NewSolutionCommandContract.GetResult<SolutionDocument>(@"SolutionDocument", null);
                            // The project file sits beside the solution and takes its name. For
                            // example, Path C:\Work\Line1.sln with Name Line1 gives
                            // C:\Work\Line1.hmiproj.
                            var hmiProject = (Item)Factory.Current.Create
                                (
                                    @"hmi_project",

                                    HmiProjectProperties.HmiProjectKindProperty, HmiProjectKind.Project,
                                    HmiProjectProperties.NameProperty, script.Name,
                                    HmiProjectProperties.DefinitionStreamPathProperty, Path.Combine(Path.GetDirectoryName(script.Path), script.Name + @".hmiproj")
                                );

                            // Adding the item to Children attaches it to the solution; until then
                            // the created item is held only in this local.
                            solution.Children.Add(hmiProject);
                        }
                    }                
                }),

                RC.When(HmiEditorSolutionAdditions),
                
                HmiEditorSolutionAdditionsFinished,
                (Action<object>)((x) => { }),
                RC.When(HmiEditorSolutionAdditionsFinished),
                
                NewSolutionCommandContract.CreateSolutionFinished,
                (Action<object>)((x) => { })
            },            
            

            _ => true          
        );
    }
}
