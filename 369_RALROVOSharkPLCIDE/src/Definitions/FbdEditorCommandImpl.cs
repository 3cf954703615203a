/*
 * Implements the function block diagram editor's commands: adding boxes, variables, fields and
 * notes to an FbdGraph, clearing unresolved ports, swapping a box for another version of its
 * library element, and replacing variable nodes. The dialog-driven commands (AddBox, AddVariable,
 * AddExistingLocalVariable, CallMethod) let the user pick items and then invoke
 * BaseCommands.AddItem once per item. The AddItem handler builds an FbdNode from whatever shape
 * its parameter has, records it in AddCommandContract and adds it to the graph; a finalizer then
 * reads those results to extend the project's module references. Shared static state is limited to
 * remembered dialog filter texts and the recently used lists, plus a per-graph property for
 * recently added locals. The compound Replace and ReplaceBoxVersion commands run their parts in
 * the order given by RC.When; each stage returns early on cancellation or after an earlier
 * DenyOperation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Nt;
using RALROVO.Core.Utility;
using RALROVO.Diagrams.Graphs;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;

using ContextMenu = RALROVO.SharkPLC.IDE.Definitions.Menu.ContextMenu;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions
{
   /// <summary>
   /// Static holder whose fields are command definition chunks built once in their initializers,
   /// plus the helpers those handlers call at run time.
   /// </summary>
   static class FbdEditorCommandImpl
   {
      public const string CreatedItemKey = "item";

      /// <summary>
      /// Central AddItem handler for a graph. The parameter may be a callable, a variable, a
      /// library reference, a field definition, a field/callable tuple, a name/callable tuple or a
      /// LocalDefinitionKind, and each branch turns it into a node. The command can run only with a
      /// non-null graph and when the global solution predicate allows it.
      /// </summary>
      [Definition(typeof(FbdGraph))]
      [ItemDefinition]
      static IDefinitionChunk m_AddItemCommandImplementation
         = ItemCommandDefinition.Create<FbdGraph, object>(BaseCommands.AddItem, async (x, element) =>
            {
               // Unwrap runs first, so a reference with a loaded element and a field/reference
               // tuple reach the branches below as an element or a field/callable tuple; Clone
               // then gives the graph its own field definition or cloneable element instead of the
               // caller's instance.
               element = Clone(Unwrap(element));
               // Stays null when no branch matches or the user cancels the field dialog, and then
               // nothing is added or recorded.
               FbdNode node = null;

               if (element is ICallable)
               {
                  // Moves the chosen element to the front of the recently added boxes list before
                  // any naming prompt.
                  UpdateRecent(ContextMenu.RecentlyAddedBoxes, (LibraryElement)element);

                  // A function block needs an instance field, so the user is asked for a name;
                  // plain callables become nameless call nodes in the else branch.
                  if (element is FunctionBlockType)
                  {
                     // The predicate is a snapshot of the current field and public port names,
                     // compared case-insensitively.
                     var namenonunique = GetFieldNonUniquePredicate(x);

                     // The dialog has two validators: the name must not collide with an existing
                     // field or port, and it must not be null.
                     var newName = await ValueDialog<string>.Create(GT._("Name: "),
                        name => Tuple.Create(!namenonunique(name), GT._("Variable/Field of that name already exists in the current schema")),
                        name => Tuple.Create(name != null, GT._("Variable/Field needs to have an unique, non-empty name")))
                        .ShowAsync(GT._("New Element Definition")).OnResult();

                     // The instance is stored as a Local field whose type is a reference to the
                     // block type, and its name is the user's text passed through
                     // AsIdentifier(true).
                     node = FbdNode.CreateFrom(new FieldDefinition(newName.AsIdentifier(true), LibraryElementReference.Create((LibraryElement)element), LocalDefinitionKind.Local), (ICallable)element);
                  }
                  else
                  {
                     node = FbdNode.CreateFrom((ICallable)element);
                  }
               }
               else if (element is Variable)
               {
                  // A variable becomes a variable node and is recorded in the recently added
                  // variables list.
                  node = FbdNode.CreateFrom((Variable)element);
                  UpdateRecent(ContextMenu.RecentlyAddedVariables, (LibraryElement)element);
               }
               else if (element is LibraryElementReference)
               {
                  // Unwrap already replaced references whose Element was non-null with that
                  // element, so a reference that gets here had no loaded element.
                  var ler = (LibraryElementReference)element;
                  // Only this one reference is passed to the references manager, so resolution
                  // does not touch the rest of the project.
                  if (!ler.IsResolved)
                     ReferencesManager.UpdateSpecific<LibraryElementReference, LibraryElement>(new[] { ler });
                  node = FbdNode.CreateFrom(ler);
               }
               else if (element is FieldDefinition)
               {
                  // An existing field definition, as sent by AddExistingLocalVariable, becomes a
                  // node with no naming step.
                  node = FbdNode.CreateFrom((FieldDefinition)element);
               }
               else if (element is Tuple<FieldDefinition, ICallable>)
               {
                  // AddBox sends this shape with a null field, and CallMethod sends it with the
                  // node's field and its callable type.
                  var elm = (Tuple<FieldDefinition, ICallable>)element;
                  node = FbdNode.CreateFrom(elm.Item1, elm.Item2);

                  // The generated name overwrites whatever CreateFrom set. Field-backed nodes are
                  // checked against field and port names, call nodes against call names, and a
                  // node with neither gets a GUID-based identifier.
                  if (node.FieldDef != null)
                     node.NameIdentifier = SolutionRules.DetermineNonCollidingNewName(SolutionRules.SuggestNameFrom(node.FieldDef.Type), GetFieldNames(x)).AsIdentifier(true);
                  else if (node.Call != null)
                     node.NameIdentifier = SolutionRules.DetermineNonCollidingNewName(SolutionRules.SuggestNameFrom(node.Call), GetCallNames(x)).AsIdentifier(true);
                  else
                     node.NameIdentifier = Guid.NewGuid().ToString().AsIdentifier(false);

                  // The callable must also be a LibraryElement, otherwise this cast throws.
                  UpdateRecent(ContextMenu.RecentlyAddedBoxes, (LibraryElement)elm.Item2);
               }
               else if (element is Tuple<string, ICallable>)
               {
                  // The string is a name suggested by the caller; a null or empty one falls back
                  // to a name suggested from the call.
                  var elm = (Tuple<string, ICallable>)element;
                  node = FbdNode.CreateFrom(elm.Item2);

                  // In both cases the name is made unique against call names only, not field
                  // names.
                  if (string.IsNullOrEmpty(elm.Item1))
                     node.NameIdentifier = SolutionRules.DetermineNonCollidingNewName(SolutionRules.SuggestNameFrom(node.Call), GetCallNames(x)).AsIdentifier(true);
                  else
                     node.NameIdentifier = SolutionRules.DetermineNonCollidingNewName(elm.Item1, GetCallNames(x)).AsIdentifier(true);

                  UpdateRecent(ContextMenu.RecentlyAddedBoxes, (LibraryElement)elm.Item2);
               }
               else if (element is LocalDefinitionKind)
               {
                  // A bare LocalDefinitionKind starts a new-field dialog with that kind
                  // preselected; the type validator accepts only a Type, and the name must be
                  // non-empty and unused.
                  var namenonunique = GetFieldNonUniquePredicate(x);

                  using (var dialog = NewFbdFieldDialog.Create(x.Parent, (LocalDefinitionKind?)element, delegate(LibraryElement type) { return Tuple.Create(type is Type, GT._("Variable / Field Type is not selected or valid")); },
                     name => Tuple.Create(!namenonunique(name), GT._("Variable / Field Name already exists in the current schema")),
                     name => Tuple.Create(!string.IsNullOrEmpty(name), GT._("Variable / Field Name needs to be filled and unique"))))
                  {
                     var field = await dialog.ShowAsync(GT._("New Element Definition"));
                     // Cancelling leaves node null, so nothing is added.
                     if (field.HasValue)
                     {
                        node = FbdNode.CreateFrom(field.Value);
                        // A newly created field also goes to the front of the graph's recently
                        // added locals.
                        UpdateRecentlyAddedLocals(x, new[] { field.Value });
                     }
                  }
               }

               // The result is recorded under the graph before the node is inserted, so the
               // finalizer below can find it.
               if (node != null)
               {
                  AddCommandContract.SetOrOverwriteResult(x, node);
                  x.Nodes.Add(node);
               }
            },
            (x, element) => x != null && SolutionRules.GlobalSolutionCommandCanExecutePredicate());

      /// <summary>
      /// Runs after the AddItem handler and adds a module reference for each new box whose call
      /// lives in another module than the project's own. For example, if the project references
      /// {A}, the current module is C and a new box calls into module B, the list becomes {A, B};
      /// its length 2 differs from 1, so the property is rewritten.
      /// </summary>
      [Definition(typeof(FbdGraph))]
      [ItemDefinition]
      static IDefinitionChunk m_AddItemCommandImplementation2
         = ItemCommandDefinition.CreateFinalizer<FbdGraph, object>(BaseCommands.AddItem, (x, element) =>
         {
            var modules = CompilationProperties.ModuleReferencesProperty.Get(x.ParentProject);
            var moduleList = modules.ToList();
            // Results can belong to several graphs, so each entry's key is compared with this
            // graph below.
            var results = AddCommandContract.TryGetResults<FbdNode>();

            var currentModuleName = x.ParentProject.Get<string>(CompilationProperties.ModuleNameProperty);

            foreach (var r in results)
            {
               if (r.Key != x)
                  continue;

               var node = r.Value;

               // Variable and field nodes have no Call and add nothing, and neither do calls into
               // the project's own module.
               if (node.Call != null && currentModuleName != node.Call.GetModuleName())
                  moduleList.Add(new ModuleReference { ModuleRef = node.Call.GetModuleName() });
            }

            // Distinct collapses references that compare equal, so a module that is already
            // referenced is not added twice.
            var newModules = moduleList.Distinct().ToArray();

            // Writing only when the length changed avoids a property update when nothing new was
            // added.
            if (newModules.Length != modules.Length)
               CompilationProperties.ModuleReferencesProperty.Set(x.ParentProject, newModules);
         });

      /// <summary>
      /// Filter text of the Add Box dialog, kept across openings and shared by every graph for the
      /// life of the process.
      /// </summary>
      static string m_AddBox_FilterText = string.Empty;
      /// <summary>
      /// Lets the user pick one or more callables, or types whose base type is callable, and adds
      /// each as a box through AddItem. Each item is sent as a tuple with a null field, so the
      /// tuple branch of AddItem chooses a non-colliding name.
      /// </summary>
      [Definition(typeof(FbdGraph))]
      [ItemDefinition]
      static IDefinitionChunk m_AddBoxCommandImplementation
         = ItemCommandDefinition.Create<FbdGraph, object>(FbdEditorCommands.AddBox, async (x, param) =>
            {
               LibraryElement[] items;

               using (var dialog = (LibraryElementSelectorDialog)LibraryElementSelectorDialog.Create
               (x.Parent,
               delegate(LibraryElement type) { return type is ICallable || (type is Type && BackendHelpers.GetTypeBaseType((Type)type) is ICallable); },
               delegate(LibraryElement selectedItem)
               {
                  // Confirming with nothing selected is rejected with this message.
                  if (selectedItem == null)
                     return Tuple.Create(false, GT._("No selected item."));

                  return Tuple.Create(true, string.Empty);
               },
               true, DataGridSelectionMode.Extended))
               {
                  dialog.FilterText = m_AddBox_FilterText;
                  dialog.TextSelectedAll = true;

                  var result = await dialog.ShowAsync(GT._("Add Box"));

                  // A cancelled dialog adds nothing and also keeps the previous filter text,
                  // because the text is saved only after this check.
                  if (!result.HasValue)
                     return;

                  m_AddBox_FilterText = dialog.FilterText;

                  items = dialog.SelectedItems.ToArray();
               }

               // The context is captured once so that every nested AddItem below uses the same
               // workspace.
               var ctx = CommandContext.Current;

               // A Point parameter is the drop position; it is put in the workspace under this key
               // for later handlers to read.
               if (param is Point)
                  ctx.Workspace.Add("RALROVO.SharkPLC.IDE.Definitions.Commands.FbdEditorCommands.InitialPosition", param);

               foreach (var item in items)
               {
                  // Boxes are added one at a time: the context is attached and each AddItem is
                  // awaited before the next starts.
                  await ctx.AttachConfigureAwait();

                  await BaseCommands.AddItem.InvokeIfCan(Tuple.Create((FieldDefinition)null, (ICallable)item));
               }
            },
            (x, element) => x != null && SolutionRules.GlobalSolutionCommandCanExecutePredicate());

      /// <summary>
      /// Filter text of the Insert Existing Variable dialog; the AddExistingLocalVariable command
      /// also reads and writes it.
      /// </summary>
      static string m_AddVariable_FilterText = string.Empty;
      /// <summary>
      /// Lets the user pick existing variables (the filter accepts everything) and sends each one
      /// to AddItem, which creates a variable node for it.
      /// </summary>
      [Definition(typeof(FbdGraph))]
      [ItemDefinition]
      static IDefinitionChunk m_AddVariableCommandImplementation
         = ItemCommandDefinition.Create<FbdGraph, object>(FbdEditorCommands.AddVariable, async (x, element) =>
            {
               LibraryElement[] items;

               using (var dialog = (LibraryElementSelectorDialog)(LibraryElementSelectorDialog.CreateVariable(x.Parent, xx => true)))
               {
                  dialog.FilterText = m_AddVariable_FilterText;
                  dialog.TextSelectedAll = true;

                  var result = await dialog.ShowAsync(GT._("Insert Existing Variable"));

                  // Saved before the cancel check, so the text typed is remembered even when the
                  // dialog is dismissed.
                  m_AddVariable_FilterText = dialog.FilterText;

                  if (!result.HasValue)
                     return;

                  items = dialog.SelectedItems.ToArray();
               }

               // Items are sent from last to first; with selection [a, b, c], AddItem sees c, then
               // b, then a.
               for (int i = items.Length - 1; i >= 0; i--)
               {
                  await CommandContext.Current.AttachConfigureAwait();

                  await BaseCommands.AddItem.InvokeIfCan(items[i]);
               }
            },
            (x, element) => x != null && SolutionRules.GlobalSolutionCommandCanExecutePredicate());

      static string m_AddExistingLocalVariable_FilterText = string.Empty;
      /// <summary>
      /// Inserts nodes for fields already declared in the graph. With a LocalDefinitionKind
      /// argument the dialog lists Local, Output and that kind, so Input lists Local, Output and
      /// Input; without one it lists only Local fields.
      /// </summary>
      [Definition(typeof(FbdGraph))]
      [ItemDefinition]
      static IDefinitionChunk m_AddExistingLocalVariableCommandImplementation
         = ItemCommandDefinition.Create<FbdGraph, object>(FbdEditorCommands.AddExistingLocalVariable, async (x, arg) =>
         {
            Func<FieldDefinition, bool> predicate;

            if (arg is LocalDefinitionKind)
            {
               predicate = def => def.Kind == LocalDefinitionKind.Local || def.Kind == LocalDefinitionKind.Output || def.Kind == (LocalDefinitionKind)arg;
            }
            else
            {
               predicate = def => def.Kind == LocalDefinitionKind.Local;
            }

            FieldDefinition[] items;

            using (var dialog = FbdFieldSelectorDialog.CreateFieldDef(x, predicate, DataGridSelectionMode.Extended))
            {
               dialog.FilterText = m_AddVariable_FilterText;
               dialog.TextSelectedAll = true;

               var result = await dialog.ShowAsync(GT._("Insert Existing Variable"));

               m_AddVariable_FilterText = dialog.FilterText;

               if (!result.HasValue)
                  return;

               items = dialog.SelectedItems.ToArray();

               // The selection goes into the recently added locals before any node is created.
               UpdateRecentlyAddedLocals(x, items);
            }

            // As in AddVariable, the selected fields are added in reverse order, each awaited
            // after attaching the current context.
            for (int i = items.Length - 1; i >= 0; i--)
            {
               await CommandContext.Current.AttachConfigureAwait();

               await BaseCommands.AddItem.InvokeIfCan(items[i]);
            }
         },
         (x, element) => x != null && SolutionRules.GlobalSolutionCommandCanExecutePredicate());

      /// <summary>
      /// Calls a method of the block instance behind a node: AddItem receives a tuple of the node's
      /// field and its type's element, so the field type's element must be an ICallable or the cast
      /// throws.
      /// </summary>
      [Definition(typeof(FbdGraph))]
      [ItemDefinition]
      static IDefinitionChunk m_CallMethodCommandImplementation =
           ItemCommandDefinition.Create<FbdGraph, object>(FbdEditorCommands.CallMethod, (x, element) =>
           {
              // The can-execute check also accepts a Tuple<FbdNode, Method>, but only a plain
              // FbdNode parameter does anything here.
              if (element is FbdNode)
              {
                 FbdNode node = element as FbdNode;
                 BaseCommands.AddItem.InvokeIfCan(Tuple.Create(node.FieldDef, (ICallable)node.FieldDef.Type.Element));
              }
           }, (x, element) => x != null && ((element is FbdNode) || (element is Tuple<FbdNode, Method>)) && SolutionRules.GlobalSolutionCommandCanExecutePredicate());

      /// <summary>
      /// Adds an empty note to the graph and records it as the add result, so the caller can reach
      /// the new note through AddCommandContract.
      /// </summary>
      [Definition(typeof(FbdGraph))]
      [ItemDefinition]
      static IDefinitionChunk m_AddNoteCommandImplementation
         = ItemCommandDefinition.Create<FbdGraph, object>(FbdEditorCommands.AddNote, (x, element) =>
            {
               var node = FbdNote.Create();

               x.Notes.Add(node);

               AddCommandContract.SetOrOverwriteResult(x, node);
            },
            (x, element) => x != null && SolutionRules.GlobalSolutionCommandCanExecutePredicate());

      /// <summary>
      /// Per-graph array of recently added local fields, written by UpdateRecentlyAddedLocals and
      /// read by GetRecentlyAddedLocals; its default is null, which both treat as empty.
      /// </summary>
      static readonly PropertyDefinitionBase<FieldDefinition[]> m_RecentlyAddedLocalsProperty = new SimplePropertyDefinition<FieldDefinition[]>("RecentlyAddedLocalsF0EAF738-7A13-4800-8B45-CE48167F636D", null,
         null, false, false, PropertyFlags.Loading);
      /// <summary>
      /// Limit of 20, used for the recently added locals and also for the recently used box and
      /// variable lists in UpdateRecent.
      /// </summary>
      const int RecentlyAddedLocalsLimit = 20;

      /// <summary>
      /// Keeps a most recently used list. Any entry equal to the new reference is removed, the new
      /// reference goes to the front, and the tail is cut to 20. For example, with [A, B, C] and an
      /// equal reference to B being added, the list becomes [B, A, C].
      /// </summary>
      static void UpdateRecent(List<LibraryElementReference> recentBoxList, LibraryElement element)
      {
         var reference = LibraryElementReference.Create(element);

         recentBoxList.Remove(reference);
         recentBoxList.Insert(0, reference);

         while (recentBoxList.Count > RecentlyAddedLocalsLimit)
            recentBoxList.RemoveAt(recentBoxList.Count - 1);
      }

      /// <summary>
      /// A reference becomes its loaded element, or stays a reference when none is loaded. A
      /// field/reference tuple becomes a field/callable tuple only when the referenced element is
      /// callable; any other value is returned unchanged.
      /// </summary>
      static object Unwrap(object element)
      {
         if (element is LibraryElementReference)
            return ((LibraryElementReference)element).Element ?? element;

         if (element is Tuple<FieldDefinition, LibraryElementReference>)
         {
            var tuple = (Tuple<FieldDefinition, LibraryElementReference>)element;
            if (tuple.Item2.Element is ICallable)
               return Tuple.Create(tuple.Item1, (ICallable)tuple.Item2.Element);
         }

         return element;
      }

      /// <summary>
      /// A cloneable value is replaced by its Clone. In a field/callable tuple the field is cloned
      /// (null stays null) but the callable is kept as is, and other values pass through unchanged.
      /// </summary>
      static object Clone(object element)
      {
         if (element is ICloneable)
            return ((ICloneable)element).Clone();

         if (element is Tuple<FieldDefinition, ICallable>)
         {
            var tuple = (Tuple<FieldDefinition, ICallable>)element;
            return Tuple.Create(tuple.Item1 != null ? (FieldDefinition)tuple.Item1.Clone() : null, tuple.Item2);
         }

         return element;
      }

      /// <summary>
      /// Returns a predicate that is true when a name is already taken. Names are lower-cased once,
      /// so the result reflects the graph at the time of the call and ignores case: with "Motor1"
      /// declared, "MOTOR1" counts as taken.
      /// </summary>
      public static Func<string, bool> GetFieldNonUniquePredicate(ILogicalGraphModel x)
      {
         var localDefines = GetFieldNames(x);
         if (localDefines != null)
            localDefines = localDefines.Select(s => s.ToLowerInvariant()).ToArray();

         return name => localDefines.Contains(name != null ? name.ToLowerInvariant() : null);
      }

      /// <summary>
      /// Collects the names a new field must not reuse: the field names of declaration nodes, taken
      /// once each under FbdNodeDeclarationComparer, joined with the public port names of ports
      /// that have a variable. The parameter must be the generic graph model, otherwise the cast
      /// throws.
      /// </summary>
      public static string[] GetFieldNames(ILogicalGraphModel x)
      {
         var graph = (ILogicalGraphModel<ILogicalNodeModel, ILogicalPortModel, ILogicalLinkModel>)x;

         var declarations = graph.Nodes.OfType<FbdNode>().Distinct(FbdNodeDeclarationComparer.Current).ToArray();

         var portNames = graph.Ports.OfType<FbdPort>()
            .Where(p => p.GetIsPublicInputOutput() && p.Variable != null)
            .Select(p => p.CreatePublicPortName().Value);

         // Union removes exact duplicates only, using ordinary case-sensitive string equality.
         return declarations
            .Where(dn => dn.FieldDef != null)
            .Select(dn => dn.FieldDef.Name)
            .Union(portNames)
            .ToArray();
      }

      /// <summary>
      /// Names of all call nodes in the graph, in node order and without removing duplicates;
      /// AddItem uses them to keep new box names unique.
      /// </summary>
      public static string[] GetCallNames(ILogicalGraphModel x)
      {
         var graph = (ILogicalGraphModel<ILogicalNodeModel, ILogicalPortModel, ILogicalLinkModel>)x;

         return graph.Nodes.OfType<FbdNode>().ToArray()
            .Where(dn => dn.Call != null)
            .Select(dn => dn.NameIdentifier.Value)
            .ToArray();
      }

      /// <summary>
      /// Puts new locals in front of the stored list of recently added locals, keeping at most 20.
      /// For example, stored [a, b, c] plus new [c, d] gives [c, d, a, b], because Distinct keeps
      /// the first match by name and kind. A null or empty input changes nothing.
      /// </summary>
      public static void UpdateRecentlyAddedLocals(FbdGraph graph, FieldDefinition[] locals)
      {
         if (locals == null || locals.Length == 0)
            return;

         // Twenty or more new locals replace the whole list with the first twenty and skip
         // merging.
         if (locals.Length >= RecentlyAddedLocalsLimit)
         {
            var l = new FieldDefinition[RecentlyAddedLocalsLimit];
            Array.Copy(locals, l, RecentlyAddedLocalsLimit);
            m_RecentlyAddedLocalsProperty.Set(graph, l);
            return;
         }

         var recentlyAdded = m_RecentlyAddedLocalsProperty.Get(graph);
         if (recentlyAdded == null || recentlyAdded.Length == 0)
         {
            // ToArray stores a copy, so later changes to the caller's array do not reach the
            // property.
            m_RecentlyAddedLocalsProperty.Set(graph, locals.ToArray());
            return;
         }

         var newRecentlyAdded = locals.Concat(recentlyAdded)
            .Distinct(FbdFieldSelectorDialog.FieldDefinitionNameKindComparer)
            .Take(RecentlyAddedLocalsLimit)
            .ToArray();

         m_RecentlyAddedLocalsProperty.Set(graph, newRecentlyAdded);
      }

      /// <summary>
      /// Lazily yields the stored recently added locals that still exist in the graph as non-call
      /// field nodes. Entries are matched by name and kind, and the graph's current definition is
      /// returned instead of the stored copy, in the stored order. The lookup runs only when the
      /// sequence is enumerated.
      /// </summary>
      public static IEnumerable<FieldDefinition> GetRecentlyAddedLocals(this FbdGraph graph)
      {
         var locals = m_RecentlyAddedLocalsProperty.Get(graph);
         if (locals == null || locals.Length == 0)
            yield break;

         var graphFields = graph.Nodes.Where(n => !n.GetIsCall() && n.FieldDef != null).Select(n => n.FieldDef).ToList();

         foreach (var fieldDef in locals)
         {
            var field = graphFields.FirstOrDefault(n => FbdFieldSelectorDialog.FieldDefinitionNameKindComparer.Equals(n, fieldDef));
            if (field != null)
               yield return field;
         }
      }

      /// <summary>
      /// Clear on a node removes its ports whose variable reference is not resolved, together with
      /// every graph link touching them. Links go first, then the ports from the graph and from the
      /// node. The command is only available for nodes without a GetSet.
      /// </summary>
      [Definition(typeof(FbdNode))]
      [ItemDefinition]
      static IDefinitionChunk m_ClearCommandImplementation
         = ItemCommandDefinition.Create<FbdNode, object>(BaseCommands.Clear, (x, parameter) =>
            {
               var toRemove = x.Ports.Where(port => !port.Variable.IsResolved).ToArray();

               var linksToRemove = x.Graph.Links.Where(link => toRemove.Contains(link.From) || toRemove.Contains(link.To)).ToArray();

               x.Graph.Links.RemoveRange(linksToRemove);
               x.Graph.Ports.RemoveRange(toRemove);
               x.Ports.RemoveRange(toRemove);
            },
            (x, element) => (x.GetSet == null && SolutionRules.GlobalSolutionCommandCanExecutePredicate()));

      /// <summary>
      /// Clear on the whole graph removes unresolved ports of nodes without a GetSet and their
      /// links. It does nothing while a diagram node is among the selectable items in the global
      /// lookup.
      /// </summary>
      [Definition(typeof(FbdGraph))]
      [ItemDefinition]
      static IDefinitionChunk m_ClearGraphCommandImplementation
         = ItemCommandDefinition.Create<FbdGraph, object>(BaseCommands.Clear, (x, parameter) =>
            {
               if (GlobalContext.LookupManager.GlobalLookup["ISelectable"].OfType<FbdNode>().FirstOrDefault() != null)
                  return;

               var toRemove = x.Ports.Where(port => !port.Variable.IsResolved && port.Node.GetSet == null).ToArray();

               var linksToRemove = x.Links.Where(link => toRemove.Contains(link.From) || toRemove.Contains(link.To)).ToArray();

               x.Links.RemoveRange(linksToRemove);
               x.Ports.RemoveRange(toRemove);
            },
            (x, element) => SolutionRules.GlobalSolutionCommandCanExecutePredicate());

      [CommandImplementation]
      static ICommand m_RefactorRenameCommandImplementation
         = new RoutedCommandModel<IEnumerable<DeferredReference>>(RefactorCommands.Rename,
         (references) =>
         {
         },
         (references) =>
         {
            // Rename is offered only for a non-null set of references. It is refused when the
            // active document is a diagram and more than one node's identifier equals the last
            // name segment of a library reference; for example, two nodes named Pump and a
            // reference ending in Pump give false. An empty set gives true.
            if (references != null)
            {
               foreach (var deferredReference in references)
               {
                  var ler = deferredReference as LibraryElementReference;

                  var fbd = GlobalContext.LookupManager.GlobalLookup["ActiveDocument"].OfType<ICodeUnitDocument>().FirstOrDefault() as FbdGraph;
                  if (ler != null && fbd != null && fbd.Nodes.Where(n => n.NameIdentifier.Equals(ler.FullNameArray.Last().AsIdentifier(false))).Count() > 1)
                  {
                     return false;
                  }
               }

               return true;
            }

            return false;
         });

      /// <summary>
      /// Replaces boxes with another version of their library element. The stages run in order:
      /// collect target types and a common code unit, ask for a replacement per type, create the
      /// new nodes, then delete the originals. Any stage can deny the operation, and the later
      /// stages then return early.
      /// </summary>
      [CommandImplementation]
      static ICommand m_RefactorReplaceBoxVersionCommandImplementation
         = CommandFactory.CreateCompound("IContext", FbdEditorCommands.ReplaceBoxVersion,
         new ContractCommandPartColl<FbdNode, object>
            {
               ReplaceBoxVersionCommandContract.TargetsDetermined,
               (targets, parameter) =>
               {
                  // Every target shares one code unit (the can-execute check demands it), so the
                  // first node with a loaded element gives the scope for the selection dialog.
                  Item commonCU = null;

                  foreach (var node in targets)
                  {
                     var te = node.Call.GetElementSafe<LibraryElement>(null);
                     if (te != null)
                     {
                        ReplaceBoxVersionCommandContract.PushTargetType(te);
                        if (commonCU == null)
                           commonCU = node.CodeUnit;
                     }
                  }

                  ReplaceBoxVersionCommandContract.ScopeCodeUnit = commonCU;
               },

               RC.When(ReplaceBoxVersionCommandContract.TargetsDetermined),
               ReplaceBoxVersionCommandContract.AssignReplacements,
               async (targets, parameter) =>
               {
                  if (CommandContext.CurrentToken.IsCancellationRequested || !ReplaceBoxVersionCommandContract.IsOperationAllowed())
                     return;

                  var types = ReplaceBoxVersionCommandContract.GetTargetTypes();

                  var scopeCU = ReplaceBoxVersionCommandContract.ScopeCodeUnit;
                  // Without a scope or at least one target type there is nothing to offer, so the
                  // whole operation is denied.
                  if (scopeCU == null || types == null || types.Length == 0)
                  {
                     ReplaceBoxVersionCommandContract.DenyOperation();
                     return;
                  }

                  foreach (var tipe in types)
                  {
                     var nameIdent = tipe.NameIdentifier;
                     var fullUnversionedName = tipe.GetFullNameNoVersion();
                     var typeVersion = tipe.GetVersion();

                     Option<LibraryElement> result;

                     // Candidates must have the same name identifier and the same unversioned full
                     // name (ignoring case) but a different version, and must be callable or a
                     // type with a callable base. For a target Lib.Timer of one version, only
                     // other versions of Lib.Timer qualify.
                     using (var dialog = (LibraryElementSelectorDialog)(LibraryElementSelectorDialog.Create
                     (scopeCU,
                     delegate(LibraryElement type) { return nameIdent.Equals(type.NameIdentifier) && string.Equals(type.GetFullNameNoVersion(), fullUnversionedName, StringComparison.InvariantCultureIgnoreCase) && type.GetVersion() != typeVersion && (type is ICallable || (type is Type && BackendHelpers.GetTypeBaseType((Type)type) is ICallable)); },
                     delegate(LibraryElement selectedItem)
                     {
                        if (selectedItem == null)
                           return Tuple.Create(false, GT._("No selected item."));

                        return Tuple.Create(true, string.Empty);
                     },
                     false, DataGridSelectionMode.Single)))
                     {
                        // When no candidate exists the user is told so and result keeps its
                        // default value, which then goes through the no-choice branch below.
                        if (dialog.FilteredItems.Count() == 0)
                        {
                           RALROVO.SharkPLC.IDE.Controls.MessageBox.Show(GT._("No other versions available."), SH.Format(GT._("Replace version of '{0}'"), fullUnversionedName), RALROVO.Controls.Wpf.MessageBoxButton.OK);
                           result = default(Option<LibraryElement>);
                        }
                        else
                        {
                           // The filter is preset to the unversioned name so that only that
                           // element's versions show.
                           dialog.FilterText = fullUnversionedName;

                           result = await dialog.ShowAsync(SH.Format(GT._("Replace version of '{0}'"), fullUnversionedName));
                        }
                     }

                     // A type left without a choice is skipped; the loop stops entirely once the
                     // command is cancelled or denied.
                     if (!result.HasValue)
                     {
                        if (CommandContext.CurrentToken.IsCancellationRequested || !ReplaceBoxVersionCommandContract.IsOperationAllowed())
                           break;

                        continue;
                     }

                     ReplaceBoxVersionCommandContract.PushTypeReplacement(tipe, result.Value);
                  }
               },

               RC.When(ReplaceBoxVersionCommandContract.AssignReplacements),
               ReplaceBoxVersionCommandContract.CreateReplacements,
               (targets, parameter) =>
               {
                  if (CommandContext.CurrentToken.IsCancellationRequested || !ReplaceBoxVersionCommandContract.IsOperationAllowed())
                     return;

                  // With no replacements chosen, the later stages have nothing to do, so the
                  // operation is denied.
                  var replacements = ReplaceBoxVersionCommandContract.GetTypeReplacements();
                  if (replacements == null || replacements.Count == 0)
                  {
                     ReplaceBoxVersionCommandContract.DenyOperation();
                     return;
                  }

                  foreach (var node in targets)
                  {
                     var te = node.Call.GetElementSafe<LibraryElement>(null);
                     LibraryElement replacement;

                     if (te != null && replacements.TryGetValue(te, out replacement))
                     {
                        // The old node is renamed to its id first, so the new node can take the
                        // old name while both are in the graph.
                        var name = node.GetName();
                        node.SetName(node.GetId().ToString());

                        var newNode = FbdNode.CreateFrom((ICallable)replacement);
                        newNode.SetName(name);

                        // The old/new pair is recorded so that the delete stage can find the
                        // originals.
                        ReplaceBoxVersionCommandContract.PushNodeChange(node, newNode);
                        node.Graph.Nodes.Add(newNode);

                        // Port parameters are copied by matching port name; new ports without a
                        // namesake on the old node keep their defaults.
                        foreach (var port in newNode.Ports)
                        {
                           if (port.Variable != null)
                           {
                              var oldPort = node.GetPortByPortName(port.Variable.GetNameIdentifier());
                              if (oldPort != null)
                                 oldPort.Setting.CloneParametersToAnotherSetting(port.Setting);
                           }
                        }
                     }
                  }
               },

               RC.When(ReplaceBoxVersionCommandContract.CreateReplacements),
               ReplaceBoxVersionCommandContract.ProcessReplacements,
               (targets, parameter) =>
               {
               },

               RC.When(ReplaceBoxVersionCommandContract.ProcessReplacements),
               ReplaceBoxVersionCommandContract.DeleteOriginals,
               async (targets, parameter) =>
               {
                  // Deletes the original nodes, recorded as the keys of the node changes, one
                  // after another through the normal Delete command.
                  if (CommandContext.CurrentToken.IsCancellationRequested || !ReplaceBoxVersionCommandContract.IsOperationAllowed())
                     return;

                  var ng = ReplaceBoxVersionCommandContract.GetReplacedNodes();

                  if (ng != null)
                  {
                     foreach (var n in ng)
                     {
                        await CommandContext.Current.AttachConfigureAwait();

                        await BaseCommands.Delete.InvokeIfCan(n.Key);
                     }
                  }
               }
            },
            (targets, parameter) =>
            {
               // Allowed only when every target is a resolved call without a GetSet and all
               // targets belong to the same code unit.
               if (!SolutionRules.GlobalSolutionCommandCanExecutePredicate())
                  return false;

               Item common = null;

               foreach (var q in targets)
               {
                  if (q.GetSet != null || q.Call == null || !q.Call.IsResolved)
                     return false;

                  var cu = q.CodeUnit;
                  if (common != null && common != cu)
                     return false;
                  common = cu;
               }

               return true;
            });

      /// <summary>
      /// Graph-level part of Replace. It checks the targets, asks the user for a variable, an
      /// existing reference or a new field, and stores the answer; the node-level handlers below do
      /// the replacement, and the final stage runs any refactoring the dialog produced. It is
      /// available whenever a diagram is in the IContext lookup.
      /// </summary>
      [CommandImplementation]
      static ICommand m_ReplaceCommandImplementation_Base
         = CommandFactory.CreateCompound(BaseCommands.Replace,
         new CommandPartColl<object>
         {
            ReplaceCommandContract.TargetsDetermined,

            RC.When(ReplaceCommandContract.TargetsDetermined),
            ReplaceCommandContract.OperationChecked,
            delegate(object parameter)
            {
               var targets = ReplaceCommandContract.GetTargets().OfType<FbdNode>();

               // No diagram nodes among the targets means there is nothing to replace.
               if (targets.Count() == 0)
                  ReplaceCommandContract.DenyOperation();

               if (targets.All(t => (object)t.Graph == targets.FirstOrDefault()))
                  ReplaceCommandContract.DenyOperation();
            },

            RC.When(ReplaceCommandContract.OperationChecked),
            ReplaceCommandContract.DialogUserInput,
            async delegate(object parameter)
            {
               if (CommandContext.CurrentToken.IsCancellationRequested || !ReplaceCommandContract.IsOperationAllowed())
                  return;

               // The dialog is opened for the graph of the first target, and new fields are named
               // against that graph's existing names.
               var target = ReplaceCommandContract.GetTargets().OfType<FbdNode>().First();

               var g = (FbdGraph)target.Graph;

               var namenonunique = GetFieldNonUniquePredicate(g);

               using (var dialog = ReplaceBoxDialog.Create(g,
                  (a) => NewFbdFieldDialog.Create(a.Parent, null,
                     delegate(LibraryElement type) { return Tuple.Create(type is Type, GT._("Variable / Field Type is not selected or valid")); },
                     name => Tuple.Create(!namenonunique(name), GT._("Variable / Field Name already exists in the current schema")),
                     name => Tuple.Create(!string.IsNullOrEmpty(name), GT._("Variable / Field Name needs to be filled and unique")))))
               {
                  var result = await dialog.ShowAsync(GT._("Replace with variable or field"));

                  if (!result.HasValue)
                  {
                     ReplaceCommandContract.DenyOperation();
                     return;
                  }

                  DeferredReference tipe;

                  // The dialog result is (reference, field, refactor chunk). A reference is used
                  // directly. Without one, a chunk yields a reference built from its first
                  // variable chunk's full name and the module name of its project chunk's original
                  // element; with neither, the reference is null and the new field is used
                  // instead.
                  if (result.Value.Item1 == null)
                   {
                     if(result.Value.Item3 == null)
                     {
                        tipe = null;
                     }
                     else
                     {
                        var n1 = result.Value.Item3.Descendants().OfType<VariableRefactorChunk>().First();
                        var n2 = result.Value.Item3.DescendantsAndSelf().OfType<ProjectRefactorChunk>().First();
                        
                        tipe = LibraryElementReference.Create(n1.FullName,
                                                                          CompilationProperties.ModuleNameProperty.Get(n2.Original.Element));
                     }
                  }
                  else
                  {
                     tipe = result.Value.Item1;
                  }

                  // Both the full tuple and the chosen reference are stored; the node-level
                  // OperationPerformed handler reads them back.
                  ReplaceCommandContract.SetResult(result.Value);
                  ReplaceCommandContract.SetResult(tipe);
               }
            },

            RC.When(ReplaceCommandContract.DialogUserInput),
            ReplaceCommandContract.ResultsDetermined,

            RC.When(ReplaceCommandContract.ResultsDetermined),
            ReplaceCommandContract.OperationPerformed,

            RC.When(ReplaceCommandContract.OperationPerformed),
            ReplaceCommandContract.OperationFinalized,
            async delegate(object parameter)
            {
               if (CommandContext.CurrentToken.IsCancellationRequested || !ReplaceCommandContract.IsOperationAllowed())
                  return;

               // Runs after the nodes were updated, so the refactoring chunk is applied to the
               // graph that already holds the replacements.
               var x = ReplaceCommandContract.TryGetResult<Tuple<DeferredReference, FieldDefinition, RefactorChunk>>(null);
               var tipe = ReplaceCommandContract.TryGetResult<DeferredReference>(null);

               // perform refactoring
               if (x != null && x.Item3 != null)
                  await RefactorCommands.Refactor.InvokeIfCan(x.Item3);
            }
         },
         delegate(object parameter)
         {
            return GlobalContext.LookupManager.GlobalLookup["IContext"].Any(x => x is FbdGraph);
         });


      /// <summary>
      /// Node-level part of Replace. Call nodes deny the operation and other nodes register
      /// themselves as targets; the command is available only for nodes with a GetSet.
      /// </summary>
      [Definition(typeof(FbdNode))]
      [ItemDefinition]
      static IDefinitionChunk m_ReplaceCommandImplementation
         = ItemCommandDefinition
            .CreateCompound<FbdNode, object>(BaseCommands.Replace,
            new ItemCommandPartColl<FbdNode, object>
            {
               ReplaceCommandContract.TargetsDetermined,

               (target, parameter) =>
               {
                  if (target.GetIsCall())
                     ReplaceCommandContract.DenyOperation();
                  else
                     ReplaceCommandContract.SetTargets(target);
               },

               RC.When(ReplaceCommandContract.ResultsDetermined),
               ReplaceCommandContract.OperationPerformed,
               (target, parameter) =>
               {
                  if (CommandContext.CurrentToken.IsCancellationRequested || !ReplaceCommandContract.IsOperationAllowed())
                     return;

                  var g = (FbdGraph)target.Graph;

                  var r = ReplaceCommandContract.TryGetResult<Tuple<DeferredReference, FieldDefinition, RefactorChunk>>(null);
                  var tipe = ReplaceCommandContract.TryGetResult<DeferredReference>(null);

                  // A reference makes the node and all its ports point to it, rebuilds external
                  // references when there is a parent project, and drops the field. Otherwise the
                  // node gets its own copy of the new field, and its ports get a scoped reference
                  // to that field's name. Either way only one of VariableRef and FieldDef stays
                  // set.
                  if (tipe != null)
                  {
                     target.VariableRef = tipe;

                     if (g.ParentProject != null)
                        target.BuildExternalReferences(g.ParentProject);

                     foreach (var port in target.Ports)
                        port.Variable = target.VariableRef;

                     target.FieldDef = null;
                  }
                  else if (r != null)
                  {
                     target.FieldDef = r.Item2.CloneTyped<FieldDefinition>();

                     foreach (var port in target.Ports)
                        port.Variable = ScopedVariableReference.Create(target.FieldDef.NameIdentifier);

                     target.VariableRef = null;
                  }
               }
            },
            (target, x) => (target.GetSet != null && SolutionRules.GlobalSolutionCommandCanExecutePredicate()));

      /// <summary>
      /// Graph-level part of ReplaceAll, the same as Replace except for the wording of the dialog
      /// and that its targets must all lie in one graph; its can-execute always returns true.
      /// </summary>
      [CommandImplementation]
      static ICommand m_ReplaceAllCommandImplementation_Base
         = CommandFactory.CreateCompound(BaseCommands.ReplaceAll,
         new CommandPartColl<object>
         {
            ReplaceCommandContract.TargetsDetermined,

            RC.When(ReplaceCommandContract.TargetsDetermined),
            ReplaceCommandContract.OperationChecked,
            delegate(object parameter)
            {
               var targets = ReplaceCommandContract.GetTargets().OfType<FbdNode>();

               // Denied when no diagram node is targeted or the targets span more than one graph.
               if (targets.Count() == 0 || !targets.All(t => t.Graph == targets.First().Graph))
                  ReplaceCommandContract.DenyOperation();
            },

            RC.When(ReplaceCommandContract.OperationChecked),
            ReplaceCommandContract.DialogUserInput,
            async delegate(object parameter)
            {
               if (CommandContext.CurrentToken.IsCancellationRequested || !ReplaceCommandContract.IsOperationAllowed())
                  return;

               var target = ReplaceCommandContract.GetTargets().OfType<FbdNode>().First();

               var g = (FbdGraph)target.Graph;

               var namenonunique = GetFieldNonUniquePredicate(g);

               using (var dialog = ReplaceBoxDialog.Create(g,
                  (a) => NewFbdFieldDialog.Create(a.Parent, null,
                     delegate(LibraryElement type) { return Tuple.Create(type is Type, GT._("Variable / Field Type is not selected or valid")); },
                     name => Tuple.Create(!namenonunique(name), GT._("Variable / Field Name already exists in the current schema")),
                     name => Tuple.Create(!string.IsNullOrEmpty(name), GT._("Variable / Field Name needs to be filled and unique")))))
               {
                  var result = await dialog.ShowAsync(GT._("ReplaceAll with variable or field"));

                  if (!result.HasValue)
                  {
                     ReplaceCommandContract.DenyOperation();
                     return;
                  }

                  DeferredReference tipe;

                  if (result.Value.Item1 == null)
                  {
                     if (result.Value.Item3 == null)
                     {
                        tipe = null;
                     }
                     else
                     {
                        var n1 = result.Value.Item3.Descendants().OfType<VariableRefactorChunk>().First();
                        var n2 = result.Value.Item3.DescendantsAndSelf().OfType<ProjectRefactorChunk>().First();

                        tipe = LibraryElementReference.Create(n1.FullName,
                                                                          CompilationProperties.ModuleNameProperty.Get(n2.Original.Element));
                     }
                  }
                  else
                  {
                     tipe = result.Value.Item1;
                  }

                  ReplaceCommandContract.SetResult(result.Value);
                  ReplaceCommandContract.SetResult(tipe);
               }
            },

            RC.When(ReplaceCommandContract.DialogUserInput),
            ReplaceCommandContract.ResultsDetermined,

            RC.When(ReplaceCommandContract.ResultsDetermined),
            ReplaceCommandContract.OperationPerformed,

            RC.When(ReplaceCommandContract.OperationPerformed),
            ReplaceCommandContract.OperationFinalized,
            async delegate(object parameter)
            {
               if (CommandContext.CurrentToken.IsCancellationRequested || !ReplaceCommandContract.IsOperationAllowed())
                  return;

               var x = ReplaceCommandContract.TryGetResult<Tuple<DeferredReference, FieldDefinition, RefactorChunk>>(null);
               var tipe = ReplaceCommandContract.TryGetResult<DeferredReference>(null);

               // perform refactoring
               if (x != null && x.Item3 != null)
                  await RefactorCommands.Refactor.InvokeIfCan(x.Item3);
            }
         },
         delegate(object command)
         {
            return true;
         });


      /// <summary>
      /// Node-level ReplaceAll: the chosen replacement is applied to every node in the graph that
      /// the declaration comparer treats as the same declaration as the target. The nodes are
      /// copied with ToArray before the loop.
      /// </summary>
      [Definition(typeof(FbdNode))]
      [ItemDefinition]
      static IDefinitionChunk m_ReplaceAllCommandImplementation
         = ItemCommandDefinition
            .CreateCompound(BaseCommands.ReplaceAll,
            new ItemCommandPartColl<FbdNode, object>
            {
               ReplaceCommandContract.TargetsDetermined,

               (target, parameter) =>
               {
                  if (target.GetIsCall())
                     ReplaceCommandContract.DenyOperation();
                  else
                     ReplaceCommandContract.SetTargets(target);
               },
               RC.When(ReplaceCommandContract.ResultsDetermined),
               ReplaceCommandContract.OperationPerformed,
               (target, parameter) =>
               {
                  if (CommandContext.CurrentToken.IsCancellationRequested || !ReplaceCommandContract.IsOperationAllowed())
                     return;

                  var g = (FbdGraph)target.Graph;

                  var r = ReplaceCommandContract.TryGetResult<Tuple<DeferredReference, FieldDefinition, RefactorChunk>>(null);
                  var tipe = ReplaceCommandContract.TryGetResult<DeferredReference>(null);

                  FbdNodeDeclarationComparer comparer = FbdNodeDeclarationComparer.Current;

                  // The matching nodes are copied first, so changing VariableRef or FieldDef
                  // inside the loop cannot disturb the Where query over g.Nodes.
                  foreach (var node in g.Nodes.Where(n => comparer.Equals(n, target)).ToArray())
                  {
                     if (tipe != null)
                     {
                        node.VariableRef = tipe;

                        if (g.ParentProject != null)
                           node.BuildExternalReferences(g.ParentProject);

                        foreach (var port in node.Ports)
                           port.Variable = node.VariableRef;

                        node.FieldDef = null;
                     }
                     else if (r != null)
                     {
                        node.FieldDef = r.Item2.CloneTyped<FieldDefinition>();

                        foreach (var port in node.Ports)
                           port.Variable = ScopedVariableReference.Create(node.FieldDef.NameIdentifier);

                        node.VariableRef = null;
                     }
                  }
               }
            },
            (target, x) => (target.GetSet != null && SolutionRules.GlobalSolutionCommandCanExecutePredicate()));
   }
}
