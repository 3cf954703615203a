/*
 * Three chunks implement the RenameItem command, each registered with a pair of
 * RenameCommandContract markers; the second chunk's markers follow the first chunk's, and the
 * third chunk's condition marker is the one the second chunk lists after its own condition. The
 * first chunk records the old module name in RenameCommandContract.OldName and starts a project
 * refactor. The second chunk then rewrites module references in other code projects, using that
 * stored OldName, so it must run after the first. The third chunk waits for post-compile work,
 * rebuilds every code project and redeploys every controller. Each chunk acts only while
 * RenameCommandContract.IsRenameValid is true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior
{
    internal static class BaseCommandsImpl
    {
        #region Compound

        [ItemDefinition]
        [Definition("project")]
        static IDefinitionChunk m_RenameItemCommandImplementation_phase1_proj =
            ItemCommandDefinition.CreateCompound(
                BaseCommands.RenameItem,
                new ItemCommandPartColl<Item, string> {
                    RC.When(RenameCommandContract.Rename_1_CheckInput),
                    RenameCommandContract.Rename_2_Refactor,
                    (x, par) =>
                    {
                        if (RenameCommandContract.IsRenameValid)
                        {
                            // The current module name is stored before the refactor runs, because
                            // the dependency step later matches references against this old name.
                            var itemName = CompilationProperties.ModuleNameProperty.Get(x).AsIdentifier(true);
                            var newName = par.AsIdentifier(true);

                            RenameCommandContract.OldName = itemName.Value;

                            // The refactor chunk carries a reference to the project and the raw
                            // new name, and Refactor runs only if it can execute for that chunk.
                            var refactorchunk = new ProjectRefactorChunk
                            {
                                Original = x.GetRef(),
                                NewName = par
                            };
                            RefactorCommands.Refactor.InvokeIfCan(refactorchunk);
                        }
                    }
                },
                SolutionRules.ItemCommandCanExecutePredicate);

        [ItemDefinition]
        [Definition("project")]
        static IDefinitionChunk m_RenameItemCommandImplementation_phase3_proj =
                        ItemCommandDefinition.CreateCompound(
                BaseCommands.RenameItem,
                new ItemCommandPartColl<Item, string> {
                    RC.When(RenameCommandContract.Rename_3_FBDIncrementVersions),
                    RenameCommandContract.Rename_4_Dependencies,
                    (x, par) =>
                    {
                        if (RenameCommandContract.IsRenameValid)
                        {
                            // Projects whose name, compared as an identifier, equals the new name
                            // are skipped, so only the other projects are scanned for references.
                            var allItems = ((IEnumerable<object>)GlobalContext.LookupManager.GlobalLookup["codeproj"])
                                .Where(p => (p.GetName().AsIdentifier(false).Equals(par.AsIdentifier(false)) == false))
                                .OfType<Item>().ToArray();

                            foreach (var codeBackpopulationSol in allItems)
                            {
                                var refChanged = false;
                                // The Select mutates matching references and sets refChanged as a
                                // side effect, so ToArray must force it before refChanged is
                                // tested. For example, renaming "Motor" to "Drive" turns a
                                // reference to "Motor" into "Drive" and sets refChanged.
                                var moduleRefChanged = CompilationProperties.ModuleReferencesProperty.Get(codeBackpopulationSol)
                                                        .Select(r =>
                                                            {
                                                                if (r.ModuleRef.AsIdentifier(false).Equals(RenameCommandContract.OldName.AsIdentifier(false)))
                                                                {
                                                                    refChanged = true;
                                                                    r.ModuleRef = par;
                                                                }
                                                                return r;
                                                            }).ToArray();
                                if (refChanged)
                                {
                                    // The property is written back only when at least one
                                    // reference changed; otherwise the project is left untouched.
                                    CompilationProperties.ModuleReferencesProperty.Set(codeBackpopulationSol, moduleRefChanged);
                                }
                            }
                        }
                    }
                },
                SolutionRules.ItemCommandCanExecutePredicate);
        #endregion

        /// <summary>
        /// Unlike the earlier chunks, this rebuild step is registered for code units as well as
        /// projects.
        /// </summary>
        [ItemDefinition]
        [Definition("codeunit")]
        [Definition("project")]
        static IDefinitionChunk m_RenameItemCommandImplementation_phase5 =
            ItemCommandDefinition.CreateCompound(
                BaseCommands.RenameItem,
                new ItemCommandPartColl<Item, string> {
                    RC.When(RenameCommandContract.Rename_4_Dependencies),
                    RenameCommandContract.Rename_5_Rebuild,
                    async (x, par) =>
                    {
                        if (RenameCommandContract.IsRenameValid)
                        {
                            // Polls at most 10 times with 100 ms pauses, about one second in all,
                            // until no actionable projects remain; after the last try it proceeds
                            // anyway.
                            for (int i = 1; i <= 10; i++)
                            {
                                var actionableProj = PostCompileEventManager.GetActionProjectList();
                                if ((actionableProj == null) || (actionableProj.Length == 0))
                                {
                                    break;
                                }
                                await Task.Delay(100);
                            }

                            // Any pending recompile is cancelled before the full bundle build
                            // starts.
                            RecompilationManager.Current.TryCancelRecompile();

                            var controllers = ((IEnumerable<object>)GlobalContext.LookupManager.GlobalLookup["controllers"]).OfType<Item>().ToArray();

                            var codeProjs = ((IEnumerable<object>)GlobalContext.LookupManager.GlobalLookup["codeproj"]).OfType<Item>().ToArray();

                            // All code projects are built as one bundle, and controllers are
                            // deployed only if the whole bundle succeeded.
                            var result = await BuildTask.ManyBundle.InvokeAsync(new BuildTaskParameters(CommandContext.CurrentToken), codeProjs);

                            if (result.TaskBundle.OperationResult == TaskOperationResult.Succeeded)
                            {
                                await DeployTask.DeployControllersBundle.InvokeAsync(
                                    new DeployControllersParameters(
                                    controllers.Select(itm =>
                                        {
                                            // Each controller becomes a deploy item marked with
                                            // "program" set to true, under the current command
                                            // token.
                                            var d = new DeployResultItem(itm);
                                            d.SetValue("program", true);
                                            return new DeployTaskParameters(d, false, false, CommandContext.CurrentToken);
                                        }).ToArray()

                                        , CommandContext.CurrentToken));
                            }
                        }
                    }
                },
                SolutionRules.ItemCommandCanExecutePredicate);
    }


}
