/*
 * Supplies the property-grid behaviour for function block diagram nodes and notes. Static fields
 * tagged with definition attributes for FbdNode or FbdNote hold two kinds of parts: rule
 * generators, which choose the editor, setter, getter, visibility and refresh triggers for a given
 * property, and entry generators, which receive the whole selection and decide which extra
 * properties to offer. Each entry generator returns an empty array unless every selected target
 * qualifies, and then uses the first target as the representative. Value entries build an editable
 * initial-value property in the default editing mode, and otherwise a runtime-value property read
 * through the graph's debug scope. Node renames are validated for ST naming and scope uniqueness
 * and recorded as a single weak undo item before the new name is applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Media;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.ApplicationModel.Infrastructure.LogicalModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Parts;
using RALROVO.ApplicationModel.Services;
using RALROVO.ApplicationModel.View.Preferences;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.ApplicationModel.Views;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Core.Extensions.Infrastructure;
using RALROVO.Core.UndoRedo;
using RALROVO.Core.Utility;

using RALROVO.Diagrams.Graphs;
using RALROVO.Diagrams.Graphs.Model.Attributes;
using RALROVO.Diagrams.Graphs.Model.Attributes.BuildInAttributePair;

using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.IEC.DataTypes;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.STLib.Construct;
using RALROVO.SharkPLC.Compiler.STLib.Construct.Enum;
using RALROVO.SharkPLC.Compiler.STLib.Construct.Struct;
using RALROVO.SharkPLC.Compiler.Utilities;

using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Dialogs;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel.CustomFbds;
using RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors;
using RALROVO.SharkPLC.IDE.Definitions.WatchingModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Documents;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.Services;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Views.FbdPropertyGrid;
using RALROVO.SharkPLC.IDE.Views.SolutionExplorer;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;

using Microsoft.Practices.Composite.Presentation.Events;

using Type = RALROVO.SharkPLC.Compiler.STLib.Type;
using Gettext = RALROVO.Core.Gettext.GT;
using RALROVO.Core.Gettext;
using MessageBox = RALROVO.SharkPLC.IDE.Controls.MessageBox;


namespace RALROVO.SharkPLC.IDE.Definitions.View
{
  /// <summary>
  /// Holds only static registrations and helpers. The generators below share the empty-properties
  /// array and the initial-value helper at the end of the class.
  /// </summary>
  static class PropertyGridRulesFbd
  {
    #region == Node ==
    /// <summary>
    /// Shared result for every entry generator whose selection does not qualify, so rejecting a
    /// selection allocates nothing.
    /// </summary>
    readonly static PropertyDefinitionBase[] m_EmptyProperties = new PropertyDefinitionBase[0];


    /// <summary>
    /// Registers the node rule generator for FbdNode targets, so each property shown for a node is
    /// routed through GenerateRulesFor.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(FbdNode))]
    private static SimplePropertyGridPart m_NodeRulesGenerator =
      new NodeRulesGenerator();


    /// <summary>
    /// Chooses rules by testing the property in a fixed order: settings first, then value
    /// properties, then names on FbdNode targets, and finally computation order and unit. The first
    /// match wins.
    /// </summary>
    private class NodeRulesGenerator : SimplePropertyGridRulesGenerator
    {
      /// <summary>
      /// A node target whose property is not a name falls through the FbdNode branch to the
      /// computation-order and unit checks. Anything still unmatched gets empty rules.
      /// </summary>
      protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
      {
        // The settings editor is built from the unwrapped target, which is cast to object[], so it
        // receives the whole selection rather than a single node.
        if (prop.Equals(PropertyGridRulesFbdProperties.SettingsProperty))
        {
          return new SimplePropertyGridRules<T>()
          {
            Sensitivity = (x, action) =>
            {
              // Re-evaluates sensitivity whenever the editing mode changes, with the callback
              // marshalled onto the UI thread.
              return ApplicationEvents.EditingModeChangedEvent.Subscribe(
                _ => action(),
                ThreadOption.UIThread);
            },
            View = new CustomEditorPropertyViewWrapper<T>(
              new SimplePropertyView<T>(target, prop),
              (x, val) => SettingsEditor.Create((object[])SimplePropertyGrid.UnwrapTarget(x)),
              false)
          };
        }
        else if (PropertyGridHelpers.IsValueProperty(prop))
        {
          // Value properties only repaint (RefreshVisual) rather than re-read, and they react both
          // to reference updates and to debug-scope changes on the node's graph.
          return new SimplePropertyGridRules<T>()
          {
            SensitivityRefreshAction = SensitivityRefreshAction.RefreshVisual,
            Sensitivity = (x, action) =>
            {
              // The references subscription is always created. The debug-scope subscription exists
              // only for nodes whose graph raises property-change notifications.
              IDisposable referencesSubscription = ApplicationEvents.ReferencesManagerUpdatedEvent.Subscribe(
                _ => action(),
                ThreadOption.UIThread);
              IDisposable debugScopeSubscription = CreateDebugScopeChangedSubscription(x, action);
              // When both subscriptions exist, they are combined into one disposable so that
              // releasing the sensitivity releases both. Otherwise only the references
              // subscription is returned.
              if (debugScopeSubscription != null)
                return CompoundDisposable.Create(referencesSubscription, debugScopeSubscription);
              return referencesSubscription;
            }
          };
        }
        else if(target is FbdNode)
        {
          // Either name definition is accepted here, but both are edited and stored through
          // PropertyGridRulesFbdProperties.NameProperty.
          if (prop.Equals(PropertyGridRulesFbdProperties.NameProperty) || prop.Equals(ItemProperties.NameProperty))
          {

            if (target is FbdNode node)
            {
                // These rules are typed as string whatever T is, because the name is always edited
                // as text.
                return new SimplePropertyGridRules<string>()
                {
                    View = new EditablePropertyViewWrapper<string>(
                        new SimplePropertyView<string>(target, prop)),
                    Setter = (t, value) =>
                    {
                        // A failed validation returns without changing anything.
                        // ValidateNodeRename has already shown any error message to the user.
                        FbdNode nodeIn = (FbdNode)t;
                        if (!ValidateNodeRename(nodeIn, value))
                            return;

                        // Without a document context or an undo manager, the rename is applied
                        // directly in the else branch and leaves no undo history.
                        IDocumentContext documentContext = t.GetContext();

                        if (documentContext != null && documentContext.UndoManager != null)
                        {

                            // Transaction-aware contexts get their TransactionTreatment call
                            // before the undo item is added.
                            if (documentContext is IUndoTransactionDocumentContext)
                                (documentContext as IUndoTransactionDocumentContext).TransactionTreatment();

                            // The old name must be read before the set on the lines below,
                            // otherwise the undo action would restore the new value.
                            string oldName = PropertyGridRulesFbdProperties.NameProperty.Get(nodeIn);
                            // Both the undo and the redo action validate again before setting,
                            // because other names in scope may have changed since. If a name is
                            // taken by then, that step is skipped.
                            documentContext.UndoManager.AddUndoItem(nodeIn.CreateWeakUndoItem(_node =>
                            {
                                if (!ValidateNodeRename(_node, oldName))
                                    return;
                                PropertyGridRulesFbdProperties.NameProperty.Set(_node, oldName);
                            }, _node =>
                            {
                                if (!ValidateNodeRename(_node, value))
                                    return;
                                PropertyGridRulesFbdProperties.NameProperty.Set(_node, value);
                            }));



                            // The set runs inside a suppression context keyed on the item name
                            // property, so the manual undo item above stands for this change
                            // instead of a second automatic one.
                            using (new SuppressUndoRedoContext(ItemProperties.NameProperty.GetPropertyKey(nodeIn)))
                            {
                                PropertyGridRulesFbdProperties.NameProperty.Set(nodeIn, value);
                            }
                        }
                        else
                        {
                            // Plain set with no undo record, used when no undo manager is
                            // available.
                            PropertyGridRulesFbdProperties.NameProperty.Set(nodeIn, value);
                        }

                    },
                    SensitivityRefreshAction = SensitivityRefreshAction.RefreshValue,
                    Sensitivity = (x, action) =>
                    {
                        // RefreshValue re-reads the name after a references update, so a rename
                        // made elsewhere shows up in the grid.
                        return ApplicationEvents.ReferencesManagerUpdatedEvent.Subscribe(
                            _ => action(),
                            ThreadOption.UIThread);
                    }

                };
            }
          }
        }

        // Computation order is shown as an editable string. Nothing else is customised for it.
        if (prop.Equals(FbdModelProperties.ComputationOrder))
        {
            return new SimplePropertyGridRules<string>()
                { View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop))
                };
        }
        else if (prop.Equals(PropertyGridRulesTemporaryProperties.Unit))
        {
            // The unit property gets a reset wrapper around the default view.
            return new SimplePropertyGridRules<T>()
                { View = new ResetPropertyViewWrapper<T>(new SimplePropertyView<T>(target, prop))
                };
        }
        // Properties not matched above get no special rules.
        return EmptyRules<T>();
      }

      /// <summary>
      /// Returns null for non-node targets, and for graphs that don't implement
      /// INotifyPropertyChanged. The caller then keeps only its references subscription.
      /// </summary>
      private IDisposable CreateDebugScopeChangedSubscription(object x, Action action)
      {
        if (!(x is FbdNode node))
          return null;

        INotifyPropertyChanged notifyer = node.Graph as INotifyPropertyChanged;
        if (notifyer != null)
        {
          // The handler is filtered to the debug-scope property name, so other property changes on
          // the graph do not trigger a refresh.
          return notifyer.AddPropertyChangedHandler(_ => action(),
            WatchingProperties.DebugScopeProperty.Name);
        }
        return null;
      }
      /// <summary>
      /// Runs three checks in order: the rename dialog rule, ST identifier validity, then
      /// uniqueness in scope. Only the uniqueness failure shows its message box here, and any
      /// failing check returns false.
      /// </summary>
      static bool ValidateNodeRename(FbdNode node, string newName)
      {
          if (!SolutionRules.ValidateRenameDialog(node, newName))
              return false;

          if(!SolutionRules.IsValidStName(newName))
          return false; ;

        // The uniqueness test is an inline lambda invoked immediately with newName.
        if (!new Func<string, bool>(name =>
              {
                // Global nodes use their own VariableRef. Local nodes build a reference from their
                // escaped full name and the project's module name.
                var varRef = node.GetIsGlobal()
                  ? node.VariableRef
                  : LibraryElementReference.Create(node.GetFullNameEscaped(), node.Project.Get(CompilationProperties.ModuleNameProperty));

                LibraryElement[] scope;
                if (node.GetIsGlobal())
                {
                  // If no scope can be derived for a global, the base library's default namespace
                  // alone is searched.
                  if (!TryFindScopes(varRef, out scope))
                  {
                    scope = new[] { Library.BaseLibrary.DefaultNamespace };
                  }
                  return VariableHelpers.IsVariableNameUnique(name, scope);
                }
                else
                  return !varRef.IsResolved || VariableHelpers.IsVariableNameUnique(name, new[] { varRef.Element.ParentElement });
              }).Invoke(newName))
        {
          MessageBox.Show(Gettext._("Variable with the same name already exists."), Gettext._("Error"));
          return false;
        }
        return true;
      }
      /// <summary>
      /// Tries three routes to a scope list. A resolved reference yields the base namespace plus
      /// its parent. Otherwise the module's origin item is looked up and yields either its
      /// compilation unit's library namespace or the matching module namespaces. Returns false with
      /// scope null when the module is unknown, its item is null, or no module matches.
      /// </summary>
      private static bool TryFindScopes(DeferredReference reference, out LibraryElement[] scope)
      {
        if (reference.IsResolved)
        {
          scope = new[] { Library.BaseLibrary.DefaultNamespace, reference.Element.ParentElement };
          return true;
        }

        ItemReference propRef;
        // The origin dictionary is keyed by the reference's module name. A missing key drops
        // straight to the failure return.
        if (TypeManager.Current.ModuleItemOriginsDictionary.TryGetValue(reference.GetModuleName(), out propRef))
        {
          Item item = propRef.Element;
          if (item != null)
          {
            CompilationUnit cu = CompilationProperties.CompilationUnitProperty.Get(item);
            if (cu != null)
            {
              // An item with a compiled unit gives a two-entry scope: the base namespace and that
              // unit's library default namespace.
              Library l = cu.Library;
              scope = new[] { Library.BaseLibrary.DefaultNamespace, l.DefaultNamespace };
              return true;
            }
            else
            {
              // Without a compilation unit, every loaded module whose name identifier equals the
              // item's parsed module name is collected. Several modules may share a name.
              var id = IdentifierHelpers.Parse(CompilationProperties.ModuleNameProperty.Get(item));
              var modules = new List<Library>();
              foreach (var library in TypeManager.Current.Modules)
              {
                if (id.Equals(library.NameIdentifier))
                  modules.Add(library);
              }
              if (modules.Count > 0)
              {
                var idArray = CasePreservingCompoundIdentifier.Create(reference.GetNamespaceArray(), false);
                List<LibraryElement> libraryElements = new List<LibraryElement>(10);
                // The base namespace is always placed first, ahead of whatever the namespace
                // lookup finds.
                libraryElements.Add(Library.BaseLibrary.DefaultNamespace);

                // The lookup returns a buffer owned by the table. Its contents are copied with
                // AddRange before the array is handed back, and handing it back first would leave
                // the results in a buffer the table can reuse.
                var buffer = TypeManager.Current.AllModulesTable.Find(modules.Select(l => l.DefaultNamespace), idArray);
                libraryElements.AddRange(buffer.AsSegment());
                TypeManager.Current.AllModulesTable.Internal_ReturnResultsBuffer(buffer.Array);

                scope = libraryElements.ToArray();
                return true;
              }
            }
          }
        }
        scope = null;
        return false;
      }
    }

    #endregion

    #region == Note ==

    /// <summary>
    /// Registers the note rule generator for FbdNote targets.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(FbdNote))]
    private static SimplePropertyGridPart m_NoteRulesGenerator =
      new NoteRulesGenerator();

    /// <summary>
    /// Handles three note properties (text, image name and color), each with its own editor. Every
    /// other property gets empty rules.
    /// </summary>
    private class NoteRulesGenerator : SimplePropertyGridRulesGenerator
    {
      /// <summary>
      /// Reads the nearest definition stream directory of the item that owns the note's graph. It
      /// expects the graph to be an FbdGraph.
      /// </summary>
      private static string GetProjectPath(FbdNote fbdNote)
      {
        var item = (fbdNote.Graph as FbdGraph).Parent;
        return ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(item);
      }
      protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
      {
        // Text is shown only while the note type is Text. The sensitivity watches NoteType, so the
        // visibility is recomputed when the type changes. The custom editor factory supplies no
        // editor.
        if (prop.Equals(FbdModelProperties.Text))
        {
          return new SimplePropertyGridRules<string>()
          {
            View = new CustomEditorPropertyViewWrapper<string>(
              new SimplePropertyView<string>(target, prop),
                    (x, val) => { return null; },
              false),

            VisibilityPredicate = x => FbdModelProperties.NoteType.Get(x) == FbdNoteType.Text,
            Sensitivity = (WrappedItem, action) => EventWeakBinding.Create((INotifyPropertyChanged)WrappedItem, x => action(), FbdModelProperties.NoteType.Name),
          };
        }
        else if (prop.Equals(FbdModelProperties.ImageName))
        {
          // The image is picked through an open-file dialog. Its callback applies the chosen file
          // to every note in the unwrapped selection.
          var pg = new SimplePropertyGridRules<ImageValue>()
          {
            View = new OpenDialogPropertyViewWrapper<ImageValue>(new SimplePropertyView<ImageValue>(target, prop),
              new Microsoft.Win32.OpenFileDialog()
              {
                Filter = Gettext._("Image files|*.jpg;*.png;*.gif;*.bmp|All Files|*.*"),
                Title = Gettext._("Select Image"),
              },
              (dialog, wrappedItem) =>
              {
                var srcFilePath = (dialog as Microsoft.Win32.OpenFileDialog).FileName;
                var notes = ((object[])SimplePropertyGrid.UnwrapTarget(wrappedItem)).OfType<FbdNote>().ToArray();
                // All note updates run inside one change context named after the ImageName
                // property.
                using (new ChangeContext(FbdModelProperties.ImageName.Name))
                {
                  string storedFilePath = null;
                  foreach (var note in notes)
                  {
                    // The file is stored only once. The first note stores it and returns the
                    // stored path, and later notes just take that path and reload their image.
                    // With three notes: note 1 stores, notes 2 and 3 set the path. If storing
                    // returns null, the next note tries to store the file itself.
                    if (storedFilePath == null)
                      storedFilePath = note.SetAndStoreImage(srcFilePath);
                    else
                    {
                      FbdModelProperties.ImageName.Set(note, storedFilePath);
                      note.UpdateImage();
                    }
                  }
                }
              }),
          };

          // Wraps the dialog view with a reset action that passes null to SetAndStoreImage for
          // each selected note.
          pg.View = new ResetPropertyViewWrapper<ImageValue>(
            pg.View,
             (wrappedItem) =>
             {
               var notes = ((object[])SimplePropertyGrid.UnwrapTarget(wrappedItem)).OfType<FbdNote>().ToArray();
               foreach (var note in notes)
               {
                 note.SetAndStoreImage(null);
               }
             }
             );


          // The displayed value pairs the stored image name with the note's loaded image, using
          // fixed size arguments and no viewport stretching.
          pg.Getter = wrappedItem =>
            new ImageValue(FbdModelProperties.ImageName.Get(wrappedItem),
                         (wrappedItem as FbdNote).Image,
                         240, 96,
                         stretchedOnViewport: false
                         );

          // Image editing is visible only for image notes. As with text, the sensitivity on
          // NoteType re-evaluates that visibility when the type changes.
          pg.VisibilityPredicate = x => FbdModelProperties.NoteType.Get(x) == FbdNoteType.Image;

          pg.Sensitivity = (WrappedItem, action) => EventWeakBinding.Create((INotifyPropertyChanged)WrappedItem, x => action(), FbdModelProperties.NoteType.Name);

          return pg;
        }
        else if (prop.Equals(FbdModelProperties.Color))
        {
          // Color is chosen from the light palette rather than a free color picker.
          return new SimplePropertyGridRules<Color>()
          {
            View = new ColorPalettePropertyViewWrapper(
              new SimplePropertyView<Color>(target, prop),
              ColorPalette.Light),
          };
        }

        // Other note properties get empty rules.
        return EmptyRules<T>();
      }
    }

    #endregion




    #region == Node Properties ==
    /// <summary>
    /// Reuses the shared value rule generator from the code-model property grid helpers for FbdNode
    /// targets.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(FbdNode))]
    private static SimplePropertyGridPart m_ValueRulesGenerator =
      RALROVO.SharkPLC.IDE.Views.CodeModel.PropertyGridHelpers.ValueRulesGenerator;

    /// <summary>
    /// Offers Retain only when every selected node has a field definition and no call. An empty
    /// selection passes both All checks and also gets Retain.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(FbdNode))]
    private static SimplePropertyGridPart m_FieldEntries =
      SimplePropertyGridEntryGenerator.Create(
        (targetsource, target) =>
        {
          if (!target.All(t => t is FbdNode))
            return m_EmptyProperties;
          if (target.All(t => ((FbdNode)t).FieldDef != null && ((FbdNode)t).Call == null))
            return new[] { PropertyGridRulesFbdProperties.RetainProperty };
          return m_EmptyProperties;
        }
      );

     /// <summary>
     /// Single-entry array reused as the result whenever the unit entry applies.
     /// </summary>
     static readonly PropertyDefinitionBase[] m_UnitTempProperty = new PropertyDefinitionBase[]
    {
      PropertyGridRulesTemporaryProperties.Unit,
    };

    /// <summary>
    /// The unit entry appears only in the default editing mode, and only when every selected node's
    /// variable model is non-null and resolved.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(FbdNode))]
    private static SimplePropertyGridPart m_TempProperties =
      SimplePropertyGridEntryGenerator.Create(
        (targetsource, target) =>
        {
            if (target != null && EditingModes.Default.IsCurrent())
            {

                if (target.All(t => t is FbdNode))
                {
                    if (target.Cast<FbdNode>().Select(node => node.GetVariableModel()).All(modelRef => modelRef != null && modelRef.IsResolved))
                    {
                        return m_UnitTempProperty;
                    }
                }
            }
          return m_EmptyProperties;
        }
      );

    /// <summary>
    /// Targets field-backed nodes without a call, where every node has the same resolved field
    /// type. The first node stands for the whole selection when the property is built.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(FbdNode))]
    private static SimplePropertyGridPart m_LocalOrIoFieldEntries =
      SimplePropertyGridEntryGenerator.Create(
        (targetsource, target) =>
        {
          if (!target.All(t => t is FbdNode) || !target.All(t => ((FbdNode)t).FieldDef != null && ((FbdNode)t).Call == null)) // Filters out global
            return m_EmptyProperties;

          if (!target.Cast<FbdNode>().All(t => t.FieldDef.Type.IsResolved && t.FieldDef.Type.Equals(((FbdNode)target[0]).FieldDef.Type)))
            return m_EmptyProperties;

          PropertyDefinitionBase property = null;
          FbdNode node = (FbdNode)target[0];
          // In the default editing mode, the property edits the field's initial value. The setter
          // goes through ProcessEqualFields, so the value is applied to each matching field rather
          // than to this node alone.
          if (EditingModes.Default.IsCurrent())
          {
            property = PropertyGridHelpers.GetCreateSTValueProperty<FbdNode>("FbdFieldDefinition", node.GetVariableType(),
              getter: node => node.FieldDef.InitialValue,
              setter: (node, value) => node.ProcessEqualFields((_node, _value) => _node.InitialValue = _value, value));
          }
          else
          {
            // Outside the default editing mode, the value comes from runtime info for the debug
            // scope's controller. It is null when there is no scope, no controller, or no resolved
            // variable model in that scope.
            property = PropertyGridHelpers.GetCreateValueProperty(node.GetVariableType(), s =>
            {
              DebugScope scope = ((FbdNode)s).Graph.Get(WatchingProperties.DebugScopeProperty);
              if (scope == null || scope.Controller == null)
                return null;

              var varModel = ((FbdNode)s).GetVariableModel(scope.ScopeRef);
              if (varModel == null || varModel.Element == null)
                return null;

              return RuntimeInfoManager.Current.Get(scope.Controller, varModel.Element);
            });
          }

          // Either helper may return null, for example for a type it cannot represent. The entry
          // is then dropped.
          if (property == null)
            return m_EmptyProperties;

          return new[] { property };


        }

      );

    /// <summary>
    /// Every selected node must not be a function to get the name entry. The item name property is
    /// hidden below, so this becomes the only name shown.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(FbdNode))]
    private static SimplePropertyGridPart m_LocalOrIoFieldEntries2 =
      SimplePropertyGridEntryGenerator.Create(
        (targetsource, target) =>
        {
          if (!target.All(t => t is FbdNode) || !target.All(t => !((FbdNode)t).IsFunction)) // Filters out functions
            return m_EmptyProperties;

          return new[] { PropertyGridRulesFbdProperties.NameProperty };
        }
      );

    /// <summary>
    /// Targets called nodes with a field definition and no resolution error, all of one resolved
    /// type. That type also needs a property-grid descriptor whose target editors include Values.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(FbdNode))]
    private static SimplePropertyGridPart m_LocalCallFieldEntries3 =
      SimplePropertyGridEntryGenerator.Create(
        (targetsource, target) =>
        {
          if (!target.All(t => t is FbdNode) || !target.All(t => ((FbdNode)t).FieldDef != null && ((FbdNode)t).Call != null && !((FbdNode)t).GetHasResolutionError())) // Filters out global, non called and unresolved
            return m_EmptyProperties;

          if (!target.Cast<FbdNode>().All(t => t.FieldDef.Type.IsResolved && t.FieldDef.Type.Equals(((FbdNode)target[0]).FieldDef.Type)))
            return m_EmptyProperties;

          if (!StTypeDescriptorManager.Current.TryGetDescriptor((Type)((FbdNode)target[0]).FieldDef.Type.Element, out IStTypePropertyGridDescriptor rtypeDescriptor) || !rtypeDescriptor.TargetEditors.HasFlag(TargetEditor.Values))
            return m_EmptyProperties;

          PropertyDefinitionBase property = null;
          FbdNode node = (FbdNode)target[0];
          if (EditingModes.Default.IsCurrent())
          {
            // The getter merges the field's initial value with the port defaults (see
            // GetInitialValueForNode). The setter treats an empty string as null, which clears the
            // value. It then runs the refactor task and increments the graph version.
            property = PropertyGridHelpers.GetCreateSTValueProperty<FbdNode>("FbdFieldDefinition", node.GetVariableType(),
              getter: node => GetInitialValueForNode(node),
              setter: (node, value) =>
              {
                if (value == string.Empty)
                  value = null;
                FbdEditorRefactorTask.SetNodeInitialValue(node, value);
                ((FbdGraph)node.Graph).IncrementVersion(100, true);
              }
              );
          }
          else
          {
            property = PropertyGridHelpers.GetCreateValueProperty(node.GetVariableType(), s =>
            {
              DebugScope scope = ((FbdNode)s).Graph.Get(WatchingProperties.DebugScopeProperty);
              if (scope == null || scope.Controller == null)
                return null;

              var varModel = ((FbdNode)s).GetVariableModel(scope.ScopeRef);
              if (varModel == null || varModel.Element == null)
                return null;

              return RuntimeInfoManager.Current.Get(scope.Controller, varModel.Element);
            });
          }

          if (property == null)
            return m_EmptyProperties;

          return new[] { property };
        }
      );

    /// <summary>
    /// Targets nodes bound to a resolved global variable, with no call and no resolution error. All
    /// of them must have the same variable type as the first node.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(FbdNode))]
    private static SimplePropertyGridPart m_GlobVarEntries =
      SimplePropertyGridEntryGenerator.Create(
        (targetsource, target) =>
        {
          if (!target.All(t => t is FbdNode) || !target.All(t => ((FbdNode)t).VariableRef != null && ((FbdNode)t).VariableRef.IsResolved && ((FbdNode)t).Call == null && !((FbdNode)t).GetHasResolutionError()))
            return m_EmptyProperties;

          Type rtype = ((Variable)((FbdNode)target[0]).VariableRef.Element).Type;
          if (!target.Cast<FbdNode>().All(t => t.VariableRef.IsResolved && ((Variable)t.VariableRef.Element).Type.Equals(rtype)))
            return m_EmptyProperties;

          PropertyDefinitionBase property = null;
          if (EditingModes.Default.IsCurrent())
          {
            property = PropertyGridHelpers.GetCreateSTValueProperty<FbdNode>("FbdGlobalDefinition", rtype,
              getter: _fd =>
              {
                // Reads the variable's initial value as text. Returns null when the reference, the
                // element or the initial value is not of the expected kind.
                if (_fd.VariableRef is DeferredReference varRef && varRef.Element is Variable variable && variable.InitialValue is InitialValue initVal)
                  return initVal.ToString();
                return null;
              },
              setter: (_fd, _value) =>
              {
                // The new initial value is queued as an asynchronous refactor of the original
                // variable reference. The grid may keep showing the old value until that refactor
                // has run.
                RefactorManager.AddRefactorTaskAsync(
                  new RefactorManagerData(() => new RefactorModel.VariableRefactorChunk[]
                  {
                    new RefactorModel.VariableRefactorChunk()
                    {
                      Original = _fd.VariableRef.Element.GetRef(),
                      InitVal = _value,
                    }
                  })
                );
              }
              );
          }
          else
          {
            // The runtime path is the same as for local fields, but the property is typed by the
            // global variable's type.
            property = PropertyGridHelpers.GetCreateValueProperty(rtype, s =>
            {
              DebugScope scope = ((FbdNode)s).Graph.Get(WatchingProperties.DebugScopeProperty);
              if (scope == null || scope.Controller == null)
                return null;

              var varModel = ((FbdNode)s).GetVariableModel(scope.ScopeRef);
              if (varModel == null || varModel.Element == null)
                return null;

              return RuntimeInfoManager.Current.Get(scope.Controller, varModel.Element);
            });
          }

          if (property == null)
            return m_EmptyProperties;

          return new[] { property };
        }
      );

    /// <summary>
    /// Called nodes without resolution errors get the settings entry, which the node rule generator
    /// pairs with the settings editor.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(FbdNode))]
    private static SimplePropertyGridPart m_FlagsEditorEntries2 =
      SimplePropertyGridEntryGenerator.Create(
        (targetsource, target) =>
        {
          if (!target.All(t => t is FbdNode) || !target.All(t => ((FbdNode)t).Call != null && !((FbdNode)t).GetHasResolutionError()))
            return m_EmptyProperties;

          return new[] { PropertyGridRulesFbdProperties.SettingsProperty };
        }
      );

    /// <summary>
    /// WriteOnChange is hidden for call nodes and for nodes that are not set. The item name
    /// property is always hidden, in favour of the FBD name entry.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(FbdNode))]
    private static SimplePropertyGridPart m_HideEntries =
      SimplePropertyGridPart.CreateHide((target, property) =>
      {
        if (property.Equals(FbdModelProperties.WriteOnChange))
        {
          if ((target as FbdNode).GetIsCall() || !(target as FbdNode).GetIsSet())
            return true;
        }

        if (property == ItemProperties.NameProperty)
          return true;

        return false;
      }
    );
    #endregion
    
    /// <summary>
    /// Builds an aggregate initial value from the field's initial value and each port setting that
    /// has a default. Example: initial value "(A := 1)" with ports X default 5 and Y default 6. The
    /// outer parentheses are stripped, giving "(A := 1, X := 5", then ", Y := 6" is added, and the
    /// closing parenthesis yields "(A := 1, X := 5, Y := 6)". With no port defaults, the field
    /// value, or "" when it is null, is returned unchanged.
    /// </summary>
    private static string GetInitialValueForNode(FbdNode node)
    {
      string initVal = node.FieldDef.InitialValue != null ? node.FieldDef.InitialValue : "";

      bool funcPort = false;
      foreach (var p in node.Ports)
      {
        if (p.Setting != null && p.Setting.DefaultValue != null)
        {
          if (!funcPort)
          {
            // The first defaulted port opens the list. An empty initial value becomes "(". A
            // non-empty one loses its surrounding parentheses when it starts with "(" and is
            // followed by ", ".
            if (initVal == "")
              initVal = "(";
            else
            {
              string start = initVal.StartsWith("(") ? initVal.Substring(1, initVal.Length - 2) : initVal;
              initVal = "(" + start + ", ";
            }
            funcPort = true;
          }
          else
          {
            initVal += ", ";
          }

          // Only the last part of the port variable's compound name is written before ":=".
          if (p.Variable.GetNameIdentifier() is ICompoundIdentifier cmpId && cmpId.Count > 0)
          {
            initVal += $"{cmpId.Last()?.ToString()} := { p.Setting.DefaultValue}";
          }
        }
      }
      // The closing parenthesis is added only when a port default actually opened the list.
      if (funcPort)
      {
        initVal += ")";
      }

      return initVal;
    }
  }

}
