/*
 * Lets the user pick what replaces a box in an FBD graph, through four tabs: an existing global
 * variable, an existing field, a new global or a new field. Each tab has its own source, and the
 * result is a three-part tuple in which only that source's slot is filled: a reference for a
 * global, a FieldDefinition for an existing or new field, or a RefactorChunk for a new global.
 * Switching tabs recomputes the result from the chosen tab. Property changes on the two selectors
 * and on the two child dialogs also recompute it from the source that changed. Disposing the
 * dialog drops the selector subscriptions and disposes the variable selector.
 */
using System;
using System.ComponentModel;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using RALROVO.SharkPLC.IDE.Views.CodeModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
   public class ReplaceBoxDialog : CompoundDialogLogic<Tuple<DeferredReference, FieldDefinition, RefactorChunk>>
   {
      /// <summary>
      /// Tab indices matched by the SelectedTab switch in OnPropertyChanged; any other value clears
      /// the result.
      /// </summary>
      public const int GlobalsTab = 0;
      public const int FieldsTab = 1;
      public const int NewGlobalTab = 2;
      public const int NewFieldTab = 3;

      private ISelectorView<LibraryElementView> m_VariableSelector;
      private IDisposable m_Subscription;
      private FbdFieldSelectorView m_FieldSelector;

      private IDialogLogic<RefactorChunk> m_CreateVariableDialog;
      private IDialogLogic<FieldDefinition> m_CreateFieldDialog;
      private bool m_CreateVariableDialogActive;
      private bool m_CreateFieldDialogActive;
      private int m_SelectedTab;

      public IDialogLogic<RefactorChunk> CreateVariableDialog
      {
         get { return m_CreateVariableDialog; }
      }

      public bool CreateVariableDialogActive
      {
         get { return m_CreateVariableDialogActive; }
         set { DoPropertyChange(ref m_CreateVariableDialogActive, nameof(CreateVariableDialogActive), value); }
      }

      public IDialogLogic<FieldDefinition> CreateFieldDialog
      {
         get { return m_CreateFieldDialog; }
      }

      public bool CreateFieldDialogActive
      {
         get { return m_CreateFieldDialogActive; }
         set { DoPropertyChange(ref m_CreateFieldDialogActive, nameof(CreateFieldDialogActive), value); }
      }

      public ISelectorView<LibraryElementView> VariableSelector
      {
         get { return m_VariableSelector; }
      }

      public FbdFieldSelectorView FieldSelector
      {
         get { return m_FieldSelector; }
      }

      public string ErrorMessage
      {
         get { return null; }
      }

      public int SelectedTab
      {
         get { return m_SelectedTab; }
         set
         {
            DoPropertyChange(ref m_SelectedTab, nameof(SelectedTab), value);
         }
      }

      private ReplaceBoxDialog(FbdGraph graph, Func<FbdGraph, IDialogLogic<FieldDefinition>> newFieldDialog)
      {
         // Starts at -1, meaning no tab is selected. The field is set directly, so no property
         // change fires here.
         m_SelectedTab = -1;
         m_VariableSelector = SelectorViewFactory.GlobalVariableViewSelector;
         // The visible text starts as the selector's current filter text.
         m_VariableSelector.Text = m_VariableSelector.FilterText;
         // The new-field dialog comes from a factory supplied by the caller, which receives the
         // same graph.
         m_CreateFieldDialog = newFieldDialog(graph);
         m_CreateVariableDialog = GlobalVariableDialog.Create();
         // This filter accepts every field, so all distinct local and I/O fields are listed.
         m_FieldSelector = FbdSelectorViewFactory.Create(graph, fd => true);

         // Any property change on either selector recomputes the result from that selector. Both
         // subscriptions are bundled into one disposable, which is released in OnDisposed.
         m_Subscription = CompoundDisposable.Create(VariableSelector.AddPropertyChangedHandler(v => UpdateResultVariable(), string.Empty),
                                                    FieldSelector.AddPropertyChangedHandler(v => UpdateResultField(), string.Empty));

         AttachToChild(CreateFieldDialog);
         AttachToChild(CreateVariableDialog);
      }

      public static ReplaceBoxDialog Create(FbdGraph graph, Func<FbdGraph, IDialogLogic<FieldDefinition>> newFieldDialog)
      {
         return new ReplaceBoxDialog(graph, newFieldDialog);
      }

      /// <summary>
      /// Only the two creation dialogs are handled; a property change in either one rebuilds the
      /// result from that dialog.
      /// </summary>
      protected override void OnChildPropertyChanged(IDialogLogic child,PropertyChangedEventArgs e)
      {
         if (child == CreateVariableDialog)
         {
            UpdateResultNewVariable();
         }
         else if (child == CreateFieldDialog)
         {
            UpdateResultNewField();
         }
      }

      /// <summary>
      /// Only SelectedTab changes are acted on. Each tab rebuilds the result from its own source,
      /// so switching from the globals tab to the fields tab replaces a variable result with the
      /// selected field, or with none.
      /// </summary>
      protected override void OnPropertyChanged(string propertyName)
      {
         if(propertyName.Equals(nameof(SelectedTab)))
         {
            switch(SelectedTab)
            {
               case GlobalsTab:
                  UpdateResultVariable();
                  break;
               case FieldsTab:
                  UpdateResultField();
                  break;
               case NewGlobalTab:
                  UpdateResultNewVariable();
                  break;
               case NewFieldTab:
                  UpdateResultNewField();
                  break;
               default:
                  Result = null;
                  HasResult = false;
                  break;
            }
         }
      }

      /// <summary>
      /// A finished new-field dialog fills only the FieldDefinition slot; otherwise the result is
      /// cleared.
      /// </summary>
      private void UpdateResultNewField()
      {
         if (CreateFieldDialog.HasResult)
         {
            Result = Tuple.Create(null as DeferredReference, CreateFieldDialog.Result, null as RefactorChunk);
            HasResult = true;
         }
         else
         {
            Result = null;
            HasResult = false;
         }
      }

      /// <summary>
      /// A finished new-global dialog fills only the RefactorChunk slot.
      /// </summary>
      private void UpdateResultNewVariable()
      {
         if (CreateVariableDialog.HasResult)
         {
            Result = Tuple.Create(null as DeferredReference, null as FieldDefinition, CreateVariableDialog.Result);
            HasResult = true;
         }
         else
         {
            Result = null;
            HasResult = false;
         }
      }

      /// <summary>
      /// Uses the selected global only if it wraps a non-null library element, which becomes the
      /// DeferredReference slot.
      /// </summary>
      private void UpdateResultVariable()
      {
         LibraryElementView selectedItem = VariableSelector.SelectedItem as LibraryElementView;
         if (selectedItem != null)
         {
            var selectedType = selectedItem.WrappedItem.Element;
            if (selectedType != null)
            {
               Result = Tuple.Create((DeferredReference)LibraryElementReference.Create(selectedType), null as FieldDefinition, null as RefactorChunk);
               HasResult = true;
               return;
            }
         }

         Result = null;
         HasResult = false;
      }

      /// <summary>
      /// The selected field, if any, fills the FieldDefinition slot; no selection clears the
      /// result.
      /// </summary>
      private void UpdateResultField()
      {
         FieldDefinition selectedItem = FieldSelector.SelectedItem as FieldDefinition;
         if (selectedItem != null)
         {
            Result = Tuple.Create(null as DeferredReference, selectedItem, null as RefactorChunk);
            HasResult = true;
            return;
         }

         Result = null;
         HasResult = false;
      }

      /// <summary>
      /// The base cleanup runs first. Then the subscriptions are disposed once and nulled, so a
      /// second call skips them.
      /// </summary>
      protected override void OnDisposed()
      {
         base.OnDisposed();

         if (m_Subscription != null)
         {
            m_Subscription.Dispose();
            m_Subscription = null;
         }

         // The selector is disposed only if it implements IDisposable, and the reference is
         // dropped either way.
         if (m_VariableSelector is IDisposable)
         {
            (m_VariableSelector as IDisposable).Dispose();
         }

         m_VariableSelector = null;
      }
   }
}
