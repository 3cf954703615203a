/*
 * Command handlers for solution-tree items: cloning a code unit as a new minor version, renaming
 * items, expanding and collapsing the tree, removing items, and adding projects. Cloning and
 * code-unit renames gather library metadata now and queue a background action on the project that
 * copies it onto the target code unit after a later compile. The rename handlers share state
 * through RenameCommandContract: a failed validation clears IsRenameValid, and while it holds, the
 * old name is stored so task program references can be rewritten afterwards. The expand, collapse
 * and can-execute handlers find the solution tree by taking the first open editor whose view model
 * is a SolutionDocumentView.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using System.ComponentModel;
using System.Windows;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using System.IO;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Views.SolutionTree;
using RALROVO.Core;
using System.Security.AccessControl;
using System.Windows.Controls;
using Microsoft.Deployment.WindowsInstaller;
using RALROVO.SharkPLC.ImageParser;
using Item = RALROVO.ApplicationModel.Infrastructure.Document.Item;
using SolutionDocument = RALROVO.ApplicationModel.Infrastructure.Document.SolutionDocument;
using Editor = RALROVO.ApplicationModel.Infrastructure.Editor;
using Metadata = RALROVO.SharkPLC.IDE.Definitions.LibraryModel.Metadata;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    static partial class SolutionItemCommandImpl
    {
        private static void CloneCodeUnitAsNewVersion(Item cu, object par)
        {
            CodeVersion version = cu.Get<CodeVersion>(CodeUnitProperties.VersionProperty);
            CodeVersion newVersion = new CodeVersion(version.Major, version.Minor + 1);
            // Raises the minor number until the declaration full name is unique among items of the
            // same type under the same parent. Example: from 1.2 it tries 1.3, and if 1.3 is
            // taken, 1.4.
            while (!SolutionRules.IsUnique<string>(ProjectModelRules.DetermineCodeUnitDeclarationFullName(cu, null, null, newVersion, null), CodeUnitProperties.DeclarationFullNameProperty, cu.TypeId, (Item)cu.Parent, null))
            {
                newVersion = new CodeVersion(newVersion.Major, newVersion.Minor + 1);
            }

            // The clone gets the free version and joins the source's siblings before any metadata
            // is copied.
            Item newcu = (Item)cu.Clone();
            newcu.Set<CodeVersion>(CodeUnitProperties.VersionProperty, newVersion);
            cu.Parent.Children.Add(newcu);

            // Metadata for the source and for each child of its library element is gathered now,
            // before the action is queued. Children without metadata are left out of the list.
            IModuleScopedReference reference = cu.Get<LibraryElementReference>(CodeUnitProperties.DeclarationReference).GetModuleScopedRef();
            Metadata cuMetadata = reference.GetMetadata();
            List<Metadata> cuChildrenMetadata = new List<Metadata>();
            if (reference.Element != null)
            {
                IReadOnlyList<LibraryElement> children = ((LibraryElement)reference.Element).Children;
                if (children != null)
                {
                    foreach (LibraryElement child in children)
                    {
                        Metadata childMetadata = child.GetRef().GetMetadata();
                        if (childMetadata != null)
                        {
                            cuChildrenMetadata.Add(childMetadata);
                        }
                    }
                }
            }

            // After compilation the clone's metadata is rebuilt from the source's. Each target
            // child is paired with the source child metadata whose LibraryElementReference target
            // has a last name segment equal to that child's name identifier. If no entry matches,
            // FirstOrDefault yields null.
            PostCompileEventManager.AddActionBackgroundThread(newcu.ParentsFirstOrDefault("project"), newcu, () =>
                ProjectModelRules.CodeUnitCloneMetadata(cuMetadata, newcu, targetChild =>
                    cuChildrenMetadata.FirstOrDefault(m =>
                        m.Target != null
                        && m.Target is LibraryElementReference
                        && ((LibraryElementReference)m.Target).FullNameIdentifier.Value.Last().AsIdentifier(false).Equals(targetChild.NameIdentifier)),
                    false),
                0);
        }

        private static bool CanCloneCodeUnitAsNewVersion(Item cu, object par)
        {
            Item project = cu.ParentsFirstOrDefault("project");
            // Cloning is refused when the code unit has no enclosing project, or when the
            // project's kind is anything other than the default ProjectKind value.
            if (project == null || ProjectProperties.ProjectKind.Get(project) != default(ProjectKind))
            {
                return false;
            }
            return SolutionRules.ItemCommandCanExecutePredicate(cu, par);
        }

        private static void RememberNameBeforeRename(Item x, string par)
        {
            // The old name is stored only while the rename is still valid.
            // UpdateTaskProgramsAfterRename later reads it from the same shared contract to find
            // references to rewrite.
            if (RenameCommandContract.IsRenameValid)
            {
                RenameCommandContract.OldName = x.GetName();
            }
        }

        private static void UpdateTaskProgramsAfterRename(Item x, string par)
        {
            // A rename rejected by validation leaves every task untouched.
            if (!RenameCommandContract.IsRenameValid)
            {
                return;
            }

            foreach (Item plc in GlobalContext.LookupManager.GlobalLookup["controllers"].OfType<Item>())
            {
                foreach (ControllerTaskDefinition task in ControllerProperties.TaskDefinition.Get(plc))
                {
                    // Matches are gathered by index first and applied only after the scan, so
                    // ProgramsToRun is not changed while it is being read.
                    Dictionary<int, LibraryElementReference> replacements = new Dictionary<int, LibraryElementReference>();
                    for (int index = 0; index < task.ProgramsToRun.Count; index++)
                    {
                        LibraryElementReference program = task.ProgramsToRun[index];
                        if (x.IsItem<Item>("codeunit"))
                        {
                            // For a code unit, a program matches when its full name equals the
                            // stored old name. It is replaced by the code unit's current
                            // declaration reference.
                            if (program.FullNameIdentifier.Equals(RenameCommandContract.OldName.AsIdentifier(false)))
                            {
                                replacements.Add(index, CodeUnitProperties.DeclarationReference.Get(x));
                            }
                        }
                        else if (x.IsItem<Item>("project") && program.ModuleName.AsIdentifier(false).Equals(RenameCommandContract.OldName.AsIdentifier(false)))
                        {
                            // For a project, a program matches when its module name equals the old
                            // name. It keeps its full name and is rebuilt under the new module
                            // name held in par.
                            LibraryElementReference renamed = LibraryElementReference.Create(program.FullNameIdentifier, par);
                            replacements.Add(index, renamed);
                        }
                    }

                    if (replacements.Count > 0)
                    {
                        foreach (KeyValuePair<int, LibraryElementReference> replacement in replacements)
                        {
                            // Removing and then inserting at the same index keeps the list length
                            // and every other entry's position, so the remaining stored indices
                            // still point at the right slots.
                            task.ProgramsToRun.RemoveAt(replacement.Key);
                            task.ProgramsToRun.Insert(replacement.Key, replacement.Value);
                        }
                        // The refresh is posted to the UI context so the controller's task view
                        // updates on the UI thread.
                        GlobalContext.UIContext.Post(state => ControllerProperties.TaskDefinition.Refresh(plc), null);
                    }
                }
            }
        }

        private static void CollapseAll(Item x, object par)
        {
            SolutionDocumentView view = GlobalContext.LookupManager.GlobalLookup["editor"]
                .OfType<Editor>()
                .Select(editor => editor.ViewModel)
                .OfType<SolutionDocumentView>()
                .FirstOrDefault();
            if (view != null)
            {
                // The root item is excluded, so it keeps its own expansion state. ToArray fixes
                // which items are visited before any IsExpanded value changes.
                ISolutionItemView[] items = view.FlatView.Where(item => !(item is SolutionRootItemView)).ToArray();
                // Walks the snapshot from its last entry back to its first.
                for (int index = items.Length - 1; index >= 0; index--)
                {
                    ((IExpandable)items[index]).IsExpanded = false;
                }
            }
        }

        /// <summary>
        /// Enabled only while the solution tree editor is open. CanExpandAll uses the same test.
        /// </summary>
        private static bool CanCollapseAll(Item x, object par)
        {
            return GlobalContext.LookupManager.GlobalLookup["editor"]
                .OfType<Editor>()
                .Select(editor => editor.ViewModel)
                .OfType<SolutionDocumentView>()
                .FirstOrDefault() != null;
        }

        private static void ExpandAll(Item x, object par)
        {
            SolutionDocumentView view = GlobalContext.LookupManager.GlobalLookup["editor"]
                .OfType<Editor>()
                .Select(editor => editor.ViewModel)
                .OfType<SolutionDocumentView>()
                .FirstOrDefault();
            if (view != null)
            {
                ISolutionItemView[] items = view.FlatView.Where(item => !(item is SolutionRootItemView)).ToArray();
                // The delegate is first declared as null so that the lambda can call itself by
                // name.
                Action<ISolutionItemView> expandChildren = null;
                expandChildren = itemView =>
                {
                    ((IExpandable)itemView).IsExpanded = true;
                    IEnumerable<IViewModel> childViews = itemView.GetChildrenViews();
                    // Only child views that are solution items are expanded and descended into.
                    // Other view models are skipped.
                    if (childViews != null)
                    {
                        foreach (IViewModel childView in childViews)
                        {
                            ISolutionItemView childItemView = childView as ISolutionItemView;
                            if (childItemView != null)
                            {
                                expandChildren(childItemView);
                            }
                        }
                    }
                };
                for (int index = items.Length - 1; index >= 0; index--)
                {
                    expandChildren(items[index]);
                }
            }
        }

        private static bool CanExpandAll(Item x, object par)
        {
            return GlobalContext.LookupManager.GlobalLookup["editor"]
                .OfType<Editor>()
                .Select(editor => editor.ViewModel)
                .OfType<SolutionDocumentView>()
                .FirstOrDefault() != null;
        }

        private static void RenameWithRefactoring(Item x, string par)
        {
            // A failed validation clears IsRenameValid, which also makes RememberNameBeforeRename
            // and UpdateTaskProgramsAfterRename do nothing.
            if (!SolutionRules.ValidateRenameDialog(x, par))
            {
                RenameCommandContract.IsRenameValid = false;
                return;
            }

            bool renameWithoutRefactor = true;
            // Code units and projects are not passed to RenameItemWithoutRefactor here. Every
            // other item type falls through to the plain rename below.
            if (x.IsItem<Item>("codeunit") || x.IsItem<Item>("project"))
            {
                renameWithoutRefactor = false;
                if (x.IsItem<Item>("codeunit"))
                {
                    Tuple<Metadata, List<Metadata>> metadataAll = x.GetAllCodeUnitMetadata();
                    if (metadataAll.Item1 != null)
                    {
                        // The code unit's metadata is removed now, and a copy is queued to be
                        // reattached to the same item after compilation. Children are paired by
                        // their last name segment, as in cloning, but this call passes true rather
                        // than false.
                        ProjectModelRules.CodeUnitRemoveMetadata(x);
                        PostCompileEventManager.AddActionBackgroundThread(x.ParentsFirstOrDefault("project"), x, () =>
                            ProjectModelRules.CodeUnitCloneMetadata(metadataAll.Item1, x, targetChild =>
                                metadataAll.Item2.FirstOrDefault(m =>
                                    m.Target != null
                                    && m.Target is LibraryElementReference
                                    && ((LibraryElementReference)m.Target).FullNameIdentifier.Value.Last().AsIdentifier(false).Equals(targetChild.NameIdentifier)),
                                true),
                            0);
                    }
                }
            }

            if (renameWithoutRefactor && CommandableExtensions.CanInvoke(x, BaseCommands.RenameItemWithoutRefactor, par))
            {
                CommandableExtensions.Invoke(x, BaseCommands.RenameItemWithoutRefactor, par);
            }
        }

        private static bool CanRenameWithRefactoring(Item x, string par)
        {
            // Items that are neither code units nor projects are enabled exactly when the plain
            // rename command can run. Code units and projects use the shared item predicate.
            return !x.IsItem<Item>("codeunit") && !x.IsItem<Item>("project")
                ? CommandableExtensions.CanInvoke(x, BaseCommands.RenameItemWithoutRefactor, par)
                : SolutionRules.ItemCommandCanExecutePredicate(x, par);
        }

        private static bool CanNeverExecute(Item x, string par)
        {
            return false;
        }

        private static void RenameItem(Item x, string par)
        {
            // An invalid name returns without changing anything and reports nothing to the caller.
            if (!SolutionRules.ValidateRenameDialog(x, par))
            {
                return;
            }
            x.SetName(par);
        }

        private static bool CanRemoveItem(Item x, string par)
        {
            // Removal is refused for deploy items, for configuration items flagged as not
            // removable, and for items whose data point role or device role is Attribute. Every
            // other item defers to the shared item predicate.
            if (!x.IsItem<Item>("deploy"))
            {
                if (!x.IsItem<Item>("configuration") || !x.GetNotRemovable())
                {
                    if (DataPointProperties.RoleProperty.Get(x) != DataPointRole.Attribute && DeviceProperties.DeviceRoleProperty.Get(x) != DeviceRole.Attribute)
                    {
                        return SolutionRules.ItemCommandCanExecutePredicate(x, par);
                    }
                }
            }
            return false;
        }

        private static void AddProjectToSolution(SolutionDocument x, object par)
        {
            // The solution document and par are ignored. The handler runs the same AddNewProject
            // command, with a null argument, as AddNewProjectToSolution.
            CommandableExtensions.Invoke(SolutionCommands.AddNewProject, null);
        }

        private static bool CanAddProjectToSolution(SolutionDocument x, object par)
        {
            return CommandableExtensions.CanInvoke(SolutionCommands.AddNewProject, null);
        }

        private static void AddNewProjectToSolution(SolutionDocument x, object par)
        {
            CommandableExtensions.Invoke(SolutionCommands.AddNewProject, null);
        }

        private static bool CanAddNewProjectToSolution(SolutionDocument x, object par)
        {
            return CommandableExtensions.CanInvoke(SolutionCommands.AddNewProject, null);
        }
    }
}
