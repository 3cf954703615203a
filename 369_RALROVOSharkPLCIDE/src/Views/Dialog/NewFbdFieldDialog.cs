/*
 * Collects a new FBD field from a name sub-dialog, a type sub-dialog, a kind, a retain flag and an
 * optional initial value, and builds a FieldDefinition once name, kind and type are all present.
 * Changes to any part call UpdateResult, which rebuilds or clears the result. Picking a type also
 * rebuilds an initial-value editor that is bound back to InitialValue. The last accepted name and
 * type are kept in static fields, so the next dialog opens prefilled with them.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Documents;
using RALROVO.SharkPLC.IDE.FbdEditor;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.ApplicationModel.Infrastructure.Document;
using Document = RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
   public class NewFbdFieldDialog : CompoundDialogLogic<FieldDefinition>
   {
      /// <summary>
      /// Static, so it carries the last accepted name across dialog instances and prefills the next
      /// one.
      /// </summary>
      private static string m_Name = string.Empty;
      private static string m_Type = string.Empty;

      /// <summary>
      /// Static like the name and type, so the retain choice is shared by every instance of this
      /// dialog.
      /// </summary>
      private static bool m_Retain;

      private bool m_NameSelectedAll;
      private IEnumerable<LocalDefinitionKind> m_AvailableKinds;
      private LocalDefinitionKind? m_Kind;
      private string m_InitialValue;
      private IViewModel m_InitialValueEditor;

      public IDialogLogic<string> NameDialog { get; private set; }

      public bool NameSelectedAll
      {
         get { return m_NameSelectedAll; }
         set { DoPropertyChange(ref m_NameSelectedAll, nameof(NameSelectedAll), value); }
      }

      public IDialogLogic<LibraryElement> TypeDialog { get; private set; }
      public IEnumerable<LocalDefinitionKind> AvailableKinds
      {
         get { return m_AvailableKinds; }
         private set { DoPropertyChange(ref m_AvailableKinds, nameof(AvailableKinds), value); }
      }

      public LocalDefinitionKind? Kind
      {
         get { return m_Kind; }
         set
         {
            DoPropertyChange(ref m_Kind, nameof(Kind), value);
            UpdateResult();
         }
      }

      public bool IsKindRestricted { get; set; }

      public bool Retain
      {
         get { return m_Retain; }
         set
         {
            DoPropertyChange(ref m_Retain, nameof(Retain), value);
            UpdateResult();
         }
      }

      public string InitialValue
      {
         get { return m_InitialValue; }
         set
         {
            DoPropertyChange(ref m_InitialValue, nameof(InitialValue), value);
            UpdateResult();
         }
      }

      public IViewModel InitialValueEditor
      {
         get { return m_InitialValueEditor; }
         set { DoPropertyChange(ref m_InitialValueEditor, nameof(InitialValueEditor), value); }
      }

      private NewFbdFieldDialog(Document.Item codeUnit,
                                LocalDefinitionKind? kind,
                                IEnumerable<LocalDefinitionKind> availableKinds,
                                Func<string, Tuple<bool, string>>[] nameValid,
                                Func<LibraryElement, Tuple<bool, string>> typeValid)
      {
         NameDialog = ValueDialog<string>.Create(GT._("Name: "), nameValid);
         TypeDialog = LibraryElementSelectorDialog.CreateType(codeUnit, typeValid, true);

         AvailableKinds = availableKinds;
         // Must follow the creation of both sub-dialogs, because the Kind setter calls
         // UpdateResult, which reads NameDialog and TypeDialog.
         Kind = kind;
         // A kind fixed by the caller marks the choice as restricted; a null kind leaves it open
         // and blocks a result until one is chosen.
         IsKindRestricted = kind.HasValue;

         (NameDialog as ValueDialog<string>).Value = m_Name;
         NameSelectedAll = true;
         (TypeDialog as LibraryElementSelectorDialog).Text = m_Type;

         // Both sub-dialogs are attached as children, so their result changes are handled by
         // OnChildHasResultChanged.
         AttachToChild(NameDialog);
         AttachToChild(TypeDialog);
      }

      public static IDialogLogic<FieldDefinition> Create(Document.Item codeUnit,
                                                         LocalDefinitionKind? kind,
                                                         Func<LibraryElement, Tuple<bool, string>> typevalid,
                                                         params Func<string, Tuple<bool, string>>[] nameValid)
      {
         // Offers every value of LocalDefinitionKind as an available kind.
         return new NewFbdFieldDialog(codeUnit, kind, Enum.GetValues(typeof(LocalDefinitionKind)).Cast<LocalDefinitionKind>(), nameValid, typevalid);
      }

      public static IDialogLogic<FieldDefinition> Create(Document.Item codeUnit,
                                                         LocalDefinitionKind? kind,
                                                         IEnumerable<LocalDefinitionKind> availableKinds,
                                                         Func<LibraryElement, Tuple<bool, string>> typevalid,
                                                         params Func<string, Tuple<bool, string>>[] nameValid)
      {
         return new NewFbdFieldDialog(codeUnit, kind, availableKinds, nameValid, typevalid);
      }

      /// <summary>
      /// A type change first rebuilds the initial-value editor, because the value's form depends on
      /// the type. Every child change then recomputes the result.
      /// </summary>
      protected override void OnChildHasResultChanged(IDialogLogic child, bool currentval)
      {
         if (child == TypeDialog)
         {
            UpdateInitialValueEditor();
         }

         UpdateResult();
      }

      /// <summary>
      /// Rebuilds the initial-value editor for the currently selected type.
      /// </summary>
      private void UpdateInitialValueEditor()
      {
         // With no type there is no editor, and InitialValue is left unchanged.
         if (!TypeDialog.HasResult)
         {
            InitialValueEditor = null;
            return;
         }

         // The old value is cleared because it may not suit the new type. This setter also runs
         // UpdateResult.
         InitialValue = null;
         // The property reads and writes InitialValue through these lambdas, so edits in the
         // generated editor go through the setter and refresh the result.
         PropertyDefinitionBase prop =
            PropertyGridHelpers.GetCreateSTValueProperty<NewFbdFieldDialog>("NewFbdFieldDialog.InitialValue",
                                                                            TypeDialog.Result as Compiler.STLib.Type,
                                                                            x => x.InitialValue,
                                                                            (x, value) => x.InitialValue = value);

         InitialValueEditor = SimplePropertyGrid.GenerateSingle(this,
                                                                prop,
                                                                PropertyGridHelpers.DialogValueRulesGenerator,
                                                                PropertyGridRules.CommonWrappingRulesGen);
      }

      /// <summary>
      /// Builds a result only when a name, a kind and a type are all present. InitialValue may be
      /// null.
      /// </summary>
      private void UpdateResult()
      {
         if (NameDialog.HasResult &&
             Kind.HasValue &&
             TypeDialog.HasResult)
         {
            // The name is converted with AsIdentifier and no modifiers are set. For example,
            // Retain true gives Persistency.Retain, and false gives Persistency.Auto.
            Result = new FieldDefinition(NameDialog.Result.AsIdentifier(),
                                         Definitions.CodeModel.LibraryElementReference.Create(TypeDialog.Result),
                                         Kind.Value,
                                         InitialValue,
                                         Variable.Modifiers.None,
                                         Retain ? Variable.Persistency.Retain : Variable.Persistency.Auto);
            HasResult = true;

            // Remembers the accepted name and the type's full name without version, which the
            // constructor uses to prefill the next dialog.
            m_Name = ((NameDialog as ValueDialog<string>) as DialogLogicBase<string>).Result;
            m_Type = ((TypeDialog as LibraryElementSelectorDialog)?.Result).GetFullNameNoVersion();
         }
         else
         {
            // Missing any of the three parts clears both Result and HasResult.
            Result = null;
            HasResult = false;
         }
      }
   }
}
