using System;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.IDE.Views.PropertyGrid;

using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;
namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor.CellEditors
{
    /// <summary>Represents the cell representing type of the <see cref="FieldView"/>.</summary>
    internal sealed class FieldTypeCellView : ViewModelBase, IDisposable
    {
        /// <summary>Provides editor for the cell.</summary>
        private Lazy<IViewModel> m_ValueEditor;

        /// <summary>Subscription to view's type reference change event.</summary>
        private IDisposable m_OnFieldTypeChanged;

        /// <summary>Initializes the cell editor.</summary>
        /// <param name="fieldView">Type node, whose type will be observed and manipulated by the cell.</param>
        public FieldTypeCellView(FieldView fieldView)
        {
            Target = fieldView;

            // Keeps Value in step with the field; the editor itself reads through TypeProperty and
            // needs no extra subscription.
            m_OnFieldTypeChanged = fieldView.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(Value)), nameof(FieldView.TypeReference));

            m_ValueEditor = new Lazy<IViewModel>(
                () =>
                {
                    FieldView target = Target;
                    TemporaryPropertyDefinition<string, FieldView> prop = TypeProperty;
                    var rules = new SimplePropertyGridRules<string>[]
                    {
                        new SimplePropertyGridRules<string>
                        {
                            // The editor must sit below a HmiUserDatasetEditorView, whose
                            // TypeSelector supplies the suggestions; this is resolved only when
                            // the editor is first built.
                            View = new EditablePropertyViewWrapper<string>(new TypeSuggestingPropertyViewWrapper(new SimplePropertyView<string>(null), target.GetPredecessor<HmiUserDatasetEditorView>().TypeSelector)),
                            WriteabilityPredicate = _ => EditingModes.Default.IsCurrent(),
                        },
                        new CommonWrappingRules<string>(),
                    };

                    IViewModel value = SimplePropertyGrid.GenerateSingle(target, prop, rules);

                    return value;
                });
        }

        /// <summary>Represents the encapsulated data type.</summary>
        internal static readonly TemporaryPropertyDefinition<string, FieldView> TypeProperty =
            new TemporaryPropertyDefinition<string, FieldView>(
                "Temporary.Field.Type",
                view =>
                {
                    return view.TypeReference.Name;
                },
                (view, value) =>
                {
                    // Every committed text becomes a new TypeReference, so the field's type
                    // changes even when the name is unchanged.
                    view.TypeReference = new TypeReference(value);
                });

        /// <inheritdoc cref="Target"/>
        private FieldView Target { get; }

        /// <inheritdoc cref="TypeProperty"/>
        public string Value => TypeProperty.Get(Target);

        /// <summary>Provides a default value editor for this cell, if the cell is a value type cell.</summary>
        public IViewModel ValueEditor => m_ValueEditor?.Value;

        /// <inheritdoc/>
        public void Dispose()
        {
            // Detaching rules from the target here to avoid leakage via expressions and events
            if (m_ValueEditor?.IsValueCreated ?? false)
            {
                // Only an editor that was built holds rules bound to the target; an unbuilt Lazy
                // is left alone.
                if (this.ValueEditor is SimplePropertyView spv)
                {
                    spv.ResetRulesAndTarget();
                }
            }

            if (m_OnFieldTypeChanged != null)
            {
                m_OnFieldTypeChanged.Dispose();
                m_OnFieldTypeChanged = null;
            }

            // Nulling the Lazy makes ValueEditor return null after disposal.
            m_ValueEditor = null;
        }
    }
}
