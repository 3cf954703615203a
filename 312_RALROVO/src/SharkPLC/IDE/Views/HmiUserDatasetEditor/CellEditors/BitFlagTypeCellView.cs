/*
 * A grid cell that shows and edits the type of a BitFlagView. TypeProperty exposes the flag's type
 * name as a string, reading TypeReference.Name and writing a new TypeReference. The cell listens
 * for TypeReference changes and raises Value again. Its editor is built lazily as a property view
 * that suggests types and is writable only in the default editing mode. Dispose resets that editor
 * if it was built and releases the change subscription.
 */
using System;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.IDE.Views.PropertyGrid;

using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;
namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor.CellEditors
{
    internal sealed class BitFlagTypeCellView
        : CellEditorBase<BitFlagView>
    {
        /// <summary>
        /// The setter replaces the TypeReference with a new instance built from the typed name,
        /// rather than changing the existing one.
        /// </summary>
        internal static readonly TemporaryPropertyDefinition<string, BitFlagView> TypeProperty =
            new TemporaryPropertyDefinition<string, BitFlagView>(
                "Temporary.BitFlag.Type",
                (BitFlagView view) => view.TypeReference.Name,
                (BitFlagView view, string value) => view.TypeReference = new TypeReference(value));

        private IDisposable m_OnFlagTypeChanged;
        private Lazy<IViewModel> m_ValueEditor;

        public BitFlagTypeCellView(BitFlagView view)
            : base(view, "TypeReference")
        {
            // When the flag's TypeReference changes, the cell raises Value so the displayed type
            // name refreshes. Dispose releases this handle.
            m_OnFlagTypeChanged = view.AddPropertyChangedHandler((BitFlagView _) => this.RaisePropertyChanged("Value"), "TypeReference");
            // The editor is built on first access to ValueEditor, not in the constructor.
            m_ValueEditor = new Lazy<IViewModel>(GenerateValueEditor);
        }

        public override string Value => TypeProperty.Get(Target);
        public override IViewModel ValueEditor => m_ValueEditor.Value;

        public override void Dispose()
        {
            base.Dispose();

            // The IsValueCreated check lets Dispose reset an editor that already exists without
            // building one only to reset it.
            if (m_ValueEditor?.IsValueCreated == true)
            {
                if (ValueEditor is SimplePropertyView simpleView)
                    simpleView.ResetRulesAndTarget();
            }

            if (m_OnFlagTypeChanged != null)
            {
                m_OnFlagTypeChanged.Dispose();
                m_OnFlagTypeChanged = null;
            }

            m_ValueEditor = null;
        }

        /// <summary>
        /// Builds a single-property grid over TypeProperty. Type suggestions come from the
        /// TypeSelector of the HmiUserDatasetEditorView that GetPredecessor returns for the target,
        /// and the writeability predicate allows edits only while EditingModes.Default is current.
        /// </summary>
        private IViewModel GenerateValueEditor()
        {
            BitFlagView bitFlag = Target;
            return SimplePropertyGrid.GenerateSingle(
                bitFlag,
                TypeProperty,
                new SimplePropertyGridRules<string>
                {
                    View = new EditablePropertyViewWrapper<string>(
                        new TypeSuggestingPropertyViewWrapper(
                            new SimplePropertyView<string>(null),
                            Target.GetPredecessor<HmiUserDatasetEditorView>().TypeSelector
                        )
                    ),
                    WriteabilityPredicate = _ => EditingModes.Default.IsCurrent()
                },
                new Definitions.View.PropertyGridRules.CommonWrappingRules<string>());
        }
    }
}
