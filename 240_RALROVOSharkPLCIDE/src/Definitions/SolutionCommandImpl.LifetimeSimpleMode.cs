/*
 * Adds a simple-mode path to the new-solution command. After the contract's NewSolutionDialog
 * stage, a mode-selection dialog stores a boolean under KEY_SimpleMode. After the CreateSolution
 * stage, that flag decides whether a default executable project, a "main" FBD program and a "PLC"
 * controller with one task are added. The parts list places RC.When conditions, rendezvous markers
 * and handlers in order around the contract's stages. The two handlers share data only through
 * NewSolutionCommandContract's result store.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.Core.Persistence;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.Core.Gettext;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Input;
using System.Windows;
using RALROVO.ApplicationModel.Data;
using System.IO;
using System.ComponentModel.Design;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.Core.Collections;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal static class SolutionCommandImplLifetimeSimpleMode
    {

        /// <summary>
        /// Marker pairs around the dialog step and the additions step; later parts of the command
        /// refer to them through RC.When.
        /// </summary>
        public static readonly RC.Rendezvous SimpleModeDialog = RC.Get("SimpleModeDialog");
        public static readonly RC.Rendezvous SimpleModeDialogFinished = RC.Get("SimpleModeDialogFinished");
        
        public static readonly RC.Rendezvous SimpleModeSolutionAdditions = RC.Get("SimpleSolutionAdditions");
        public static readonly RC.Rendezvous SimpleModeSolutionAdditionsFinished = RC.Get("SimpleSolutionAdditionsFinished");

        /// <summary>
        /// Result key written by the dialog step and read by the additions step; if the key was
        /// never set it reads as false and nothing is added.
        /// </summary>
        public const string KEY_SimpleMode = "SimpleMode";
        /// <summary>
        /// Writes the code unit's document into the project's definition stream directory, then
        /// records the file name in DocumentStreamPathProperty. It returns early if that property
        /// isn't defined for the unit or its document isn't an IPersistentDocument.
        /// </summary>
        private static void InitDefaultProgram(Item codeUnit, Item project)
        {
            if (!ItemProperties.DocumentStreamPathProperty.IsDefinedFor(codeUnit))
            {
                return;
            }
            var doc = codeUnit.GetDocument() as IPersistentDocument;
            if (doc == null)
            {
                return;
            }
            string path = SolutionRules.DetermineDocumentName(codeUnit);
            
            
            // The directory is created before the file is opened. FileMode.Create replaces any
            // existing file of the same name.
            var d = new DirectoryInfo(ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(project));
            FileAccessLock.CreateDirectory(d);
            FileAccessLock.PerformActionSafe(
                d.GetFileInfo(path), file =>
                {
                    // When no file is handed over, nothing is stored, but the path is still
                    // recorded below.
                    if (file == null)
                    {
                        return;
                    }
                    doc.StoreTo(file);
                },
                FileMode.Create, FileAccess.Write, FileShare.None);
            // Stores the name from DetermineDocumentName, not a full path; it is resolved against
            // the directory used above.
            ItemProperties.DocumentStreamPathProperty.Set(codeUnit, path);
        }

        [CommandImplementation]
        static ICommand m_NewSolutionCommandImplementation = CommandFactory.CreateCompound(
            SolutionCommands.NewSolution,
            new CommandPartColl<object>
            {
                RC.When(NewSolutionCommandContract.NewSolutionDialog),

                SimpleModeDialog,
                async (x) => 
				{
					// A cancelled command skips the dialog, leaving KEY_SimpleMode unset, so the
					// additions step later reads false.
					if (CommandContext.Current.CancelationSource.IsCancellationRequested)
					{
						return;
					}

                    bool result = await new SimpleModeDialog().ShowAsync<bool>(GT._("Mode selection")).OnResult();

                    NewSolutionCommandContract.SetResult(KEY_SimpleMode, result);

				},
                RC.When(SimpleModeDialog),
                SimpleModeDialogFinished,
                x => 
				{
				},
                RC.When(SimpleModeDialogFinished),

                NewSolutionCommandContract.NewSolutionDialogFinished,
				x => 
				{
				},

                RC.When(NewSolutionCommandContract.CreateSolution),

                SimpleModeSolutionAdditions,
                x => 
				{
					// Cancellation also stops the additions here, even if simple mode was chosen.
					if (CommandContext.Current.CancelationSource.IsCancellationRequested)
					{
						return;
					}

                    if (!NewSolutionCommandContract.GetResult<bool>(KEY_SimpleMode, false)) 
                        return;


                    // Both values are contract results that earlier stages of the new-solution
                    // command stored under these keys.
                    var solutionCreationInfo = NewSolutionCommandContract.GetResult(
								"SolutionCreationInfo", (SolutionCreationInfo)null);
                    var solution = NewSolutionCommandContract.GetResult<SolutionDocument>
								("SolutionDocument", null);

                    // inits substituting default values for solution, deploy and default project
                    var defSolution = FactoryPrototype.Create("project", 
                        ProjectProperties.ProjectKind, ProjectKind.Executable,
                        ItemProperties.NameProperty, solutionCreationInfo.Name,
                        
                        CompilationProperties.ModuleReferencesProperty, new []{
                            new ModuleReference(){ModuleRef = "base"},
                            new ModuleReference(){ModuleRef = "Lib.Core"},
                            new ModuleReference(){ModuleRef = "Lib.Hvac"},
                            new ModuleReference(){ModuleRef = "Lib.Iec"}
                            },

                        ItemProperties.DefinitionStreamPathProperty, Path.Combine(Path.GetDirectoryName(solutionCreationInfo.Path), solutionCreationInfo.Name+".spr")
                    );
                    // The "main" program's document is written to disk by InitDefaultProgram when
                    // it is instantiated below.
                    var defCode = FactoryPrototype.Create("codeunit", 
                        CodeUnitProperties.CodeUnitKindProperty, CodeUnitKind.Program,
                        ItemProperties.NameProperty, "main",
                        CodeUnitProperties.CodeUnitLanguageTypeProperty, "fbd"
                        );                                              
                    // One freewheeling normal-operation task, "mainTask", with an empty program
                    // list and a SleepRatio of 50.0.
                    var defDeploy = FactoryPrototype.Create("controller", 
                        ItemProperties.NameProperty, "PLC",
                        ControllerProperties.TaskDefinition, new []{
							new ControllerTaskDefinition()
							{
								Category = TaskCategory.NormalOperationTask,
								Name = "mainTask",
								ProgramsToRun = new List<LibraryElementReference>(),
								Parameters = new TaskFreewheelingParameters
								{
									SleepRatio = 50.0
								}
							}});

                    
                    // The solution-loaded handler reads this flag to switch the IDE into simple
                    // GUI mode.
                    solution.Set(SolutionPropertiesSimpleMode.IsInSimpleMode, true);
                    // The controller goes under the creation info's Deploy item, not among the
                    // solution's children.
                    solutionCreationInfo.Deploy.Children.Add(defDeploy.Instantiate<Item>());
                    var defaultProject = defSolution.Instantiate<Item>();
                    solution.Children.Add(defaultProject);
                    // The project is added to the solution before the program is instantiated. It
                    // is also passed in, so the program's file goes into that project's definition
                    // stream directory.
                    defaultProject.Children.Add(defCode.Instantiate<Item>(initialize: neu => InitDefaultProgram((Item)neu, defaultProject)));
                    
				},
                RC.When(SimpleModeSolutionAdditions),
                SimpleModeSolutionAdditionsFinished,
				x => 
				{
				},
                RC.When(SimpleModeSolutionAdditionsFinished),

                NewSolutionCommandContract.CreateSolutionFinished,
				x => 
				{
				},
            },
            (x) => true
            );

    }
}
