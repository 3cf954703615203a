/*
 * Adds simple-mode restrictions to the rename, delete, copy and paste commands through
 * attribute-marked static fields. Most rules first unwrap IModelView entries to their WrappedItem.
 * They then block items of certain types, or items that contain a mixed ST code unit at any depth
 * (tested by IsInternalStCodeUnitPredicate). Paste and data-point delete are compound commands.
 * Their parts come after RC.When contract steps, so they can read or replace data prepared there
 * and call DenyOperation. Data-point delete also checks every compiled solution code unit for
 * dependencies on the variables generated for the data points.
 */
namespace RALROVO.ApplicationModel.Infrastructure
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using RALROVO.ApplicationModel.Definitions.Commands;
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Gettext;
    using RALROVO.SharkPLC.Compiler;
    using RALROVO.SharkPLC.Compiler.Ast;
    using RALROVO.SharkPLC.Compiler.Frontend;
    using RALROVO.SharkPLC.Compiler.STLib;
    using RALROVO.SharkPLC.IDE.Controls;
    using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
    using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
    using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using RALROVO.ApplicationModel.Definitions;
    using RALROVO.SharkPLC.IDE.Definitions;
    using RALROVO.SharkPLC.IDE.Definitions.Commands;
    using Microsoft.Practices.Composite.Presentation.Commands;
    using MessageBox = RALROVO.SharkPLC.IDE.Controls.MessageBox;

    internal static class CommonCommandImpl
    {
        /// <summary>
        /// Rename gets an empty execute action and only a can-execute rule. Outside simple mode it
        /// is always allowed. In simple mode it is refused when the item or any of its descendants
        /// is a mixed ST code unit.
        /// </summary>
        [ItemDefinition]
        [Definition("codeunit")]
        private static IDefinitionChunk m_RenameCodeUnitCommandImplementation =
            ItemCommandDefinition.Create<Item, object>(
                BaseCommands.RenameItem, (item, par) => { },
                (item, par) => !GuiModesSimpleMode.SimpleMode.IsCurrent() || !item.DescendantsAndSelf().Any(IsInternalStCodeUnitPredicate)
            );

        /// <summary>
        /// All three conditions must hold: the item is a codeunit, its language property is exactly
        /// "st", and its kind is Mixed. An ST code unit of another kind does not match.
        /// </summary>
        private static bool IsInternalStCodeUnitPredicate(object item)
        {
            return item.IsItem("codeunit") &&
                   CodeUnitProperties.CodeUnitLanguageTypeProperty.Get(item) == "st" &&
                   CodeUnitProperties.CodeUnitKindProperty.Get(item) == CodeUnitKind.Mixed;
        }

        [CommandImplementation]
        private static ICommand m_DeleteCommandImplementation = CommandFactory.ModifyCanExecute<IDeletable, object>(
            typeof(ISelectable).Name, BaseCommands.Delete,
            (coll, parameter) =>
            {
                if (GuiModesSimpleMode.SimpleMode.IsCurrent())
                {
                    // Refuses the delete if any selected entry is a controller, configuration or
                    // project, or contains a mixed ST code unit.
                    return
                        !coll.Select(o => o is IModelView<object> ? ((IModelView<object>)o).WrappedItem : o)
                            .Any(x => x.IsAnyItemOf("controller", "configuration", "project") ||
                                (x is Item item && item.DescendantsAndSelf().Any(IsInternalStCodeUnitPredicate)));
                }
                // Outside simple mode this rule does not restrict deletion.
                return true;
            }
        );

        [CommandImplementation]
        private static ICommand m_CopyCommandImplementation = CommandFactory.ModifyCanExecute<ICopyPaste, object>(
            typeof(ISelectable).Name, BaseCommands.Copy,
            (coll, parameter) =>
            {
                if (GuiModesSimpleMode.SimpleMode.IsCurrent())
                {
                    // Mirrors the delete rule, but the blocked types differ: controller,
                    // configuration, deploy and solution. Projects can be copied.
                    return
                        !coll.Select(o => o is IModelView<object> ? ((IModelView<object>)o).WrappedItem : o)
                            .Any(x => x.IsAnyItemOf("controller", "configuration", "deploy", "solution") ||
                                (x is Item item && item.DescendantsAndSelf().Any(IsInternalStCodeUnitPredicate)));
                }
                return true;
            }
        );

        [CommandImplementation]
        private static ICommand m_PasteCommandImplementation =
            CommandFactory.CreateCompound(
                typeof(ISelectable).Name,
                BaseCommands.Paste,
                new ContractCommandPartColl<ICopyPaste, Tuple<System.Collections.Generic.IEnumerable<ICopyPaste>, IDataObject>>()
                {
                    RC.When(CopyPasteCommandContract.CopyPasteDataPrepared),
                    CopyPasteCommandContract.DataChecked,
                    (coll, parameter) =>
                    {
                        if (GuiModesSimpleMode.SimpleMode.IsCurrent())
                        {
                            // Reads the items prepared by the earlier CopyPasteDataPrepared step.
                            var items = CopyPasteCommandContract.GetCopyPasteData();

                            // This query is lazy and is evaluated again by both Any and Except
                            // below.
                            var controllers = items.OfType<Item>().Where((item) => item.TypeId == "controller");

                            // A mixed ST code unit anywhere in the pasted data denies the whole
                            // paste. The return also skips the controller filtering.
                            if (items.OfType<Item>().Any((item) => item.DescendantsAndSelf().Any(IsInternalStCodeUnitPredicate)))
                            {
                                CopyPasteCommandContract.DenyOperation();

                                return;
                            }

                            // Otherwise controllers are dropped and the rest is still pasted. For
                            // example, a controller plus two code units becomes just the two code
                            // units.
                            if (controllers.Any())
                            {
                                CopyPasteCommandContract.UpdateCopyPasteData(
                                    items.Except(controllers).ToArray()
                                    );
                            }
                        }
                    }
                },
                (_targets, _parameter) => true);

        [CommandImplementation]
        private static ICommand m_DeleteDataPointCommandImplementation = CommandFactory.CreateCompound(
                BaseCommands.Delete,
                new CommandPartColl<object>()
                {
                    RC.When(DeleteCommandContract.TargetsDetermined),
                    DeleteCommandContract.OperationChecked,
                    (parameter) =>
                    {
                        // This part does nothing when the command was cancelled or simple mode is
                        // not current.
                        if (CommandContext.CurrentToken.IsCancellationRequested || !GuiModesSimpleMode.SimpleMode.IsCurrent()) return;

                        // Collects the delete targets and all their descendants that define
                        // GenerateVariables and have it set to true.
                        var dataPoints = DeleteCommandContract.GetUnwrappedTargets().OfType<Item>().SelectMany(p => p.DescendantsAndSelf()).
                            Where(dp => DataPointPropertiesSimpleMode.GenerateVariables.IsDefinedFor(dp) && dp.Get(DataPointPropertiesSimpleMode.GenerateVariables));

                        // Pairs each data point with its generated-variable reference, which may
                        // be null.
                        var trackedDataPoints = dataPoints.Select(dp => (dp, var: dp.Get(DataPointPropertiesSimpleMode.GeneratedVariable))).ToArray();
                        if(trackedDataPoints.Count() == 0) return;

                        // This is only a warning and does not deny the delete. A null reference
                        // counts as unresolved because of the "?? true".
                        if (trackedDataPoints.Any(tdp => !tdp.Item2?.IsResolved ?? true))
                            MessageBox.Show(GT._("Some of the selected devices/datapoints have unresolved reference to their associated variable"),
                                GT._("Delete warning"));

                        var codeunits =
                            GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("codeunit").OfType<Item>().ToArray();

                        // Dependencies cannot be computed for a code unit without a compilation
                        // unit or AST. In that case the whole delete is refused until a rebuild.
                        if (codeunits.Any(cu => cu.Get(CompilationProperties.CompilationUnitProperty) == null || cu.Get(CompilationProperties.CompilationUnitProperty).AstRoot == null))
                        {
                            DeleteCommandContract.DenyOperation();
                            MessageBox.Show(GT._("Can not delete selected devices/datapoints, project needs rebuilding"),
                                GT._("Delete error"));
                            return;
                        }

                        // Computes the dependency set of each code unit's AST. The query stays
                        // lazy until bad is enumerated.
                        var affected = codeunits.Select(cuItem => (cuItem, cuand: cuItem.Get(CompilationProperties.CompilationUnitProperty)))
                            .Select(c => (c.cuItem, c.cuand, cuast: c.cuand.AstRoot))
                            .Select(c => (c.cuItem, c.cuand, c.cuast, deps: DependencyAnalysis.GetDependencies(c.cuast)))
                            .Select(c => (deps: c.deps, cuItem: c.cuItem));

                        // Builds every data-point/code-unit pair. A pair is kept only when the
                        // variable is resolved and appears in that unit's dependencies. Unresolved
                        // variables, already warned about above, never block the delete.
                        var bad = trackedDataPoints.SelectMany(dp => affected, (dp, cu) => (dp, cu)).Where(
                            c => c.dp.var != null && c.dp.var.IsResolved &&
                            c.cu.deps.Contains(c.dp.var.Element)
                        ).Select(c => (dp: c.dp, cu: c.cu.cuItem));

                        // Materializing here stops Count and the message below from running the
                        // dependency analysis again.
                        bad = bad.ToArray();

                        if (bad.Count() > 0)
                        {
                            DeleteCommandContract.DenyOperation();
                            // Lists distinct display names, so two data points used by the same
                            // code unit name it only once.
                            MessageBox.Show(SH.Format(GT._("Can not delete selected devices/datapoints, they are referenced in:\n{0}"),
                                string.Join(", ", bad.Select(r => r.cu.GetDisplayName()).Distinct())),
                                GT._("Can not perform delete"));
                        }
                    }
                },
                (x) => true);
    }
}
