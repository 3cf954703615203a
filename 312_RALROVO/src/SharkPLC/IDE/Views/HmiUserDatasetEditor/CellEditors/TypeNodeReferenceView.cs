/*
 * Provides the type cell of an instance row. The cell shows the name of the instance's type
 * reference. Its lazily built editor adds type suggestions taken from the TypeSelector two editor
 * levels up. An edit replaces TypeReference with a new reference built from the entered name.
 * Value is re-raised whenever TypeReference changes, and Dispose detaches that handler and resets
 * the editor.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.IDE.Views.PropertyGrid;
using System;

using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;
namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor.CellEditors
{
    public sealed class TypeNodeReferenceView : ViewModelBase, IDisposable
    {
        internal static readonly TemporaryPropertyDefinition<string, InstanceView> TypeProperty = new TemporaryPropertyDefinition<string, InstanceView>(
            "Temporary.Instance.Type",
            target => target.TypeReference.Name,
            (target, value) =>
            {
                // Each edit creates a fresh TypeReference from the entered name instead of
                // changing the existing one.
                target.TypeReference = new RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel.TypeReference(value);
            });

        public TypeNodeReferenceView(InstanceView view)
        {
            Target = view;
            // The dataset is read once here; AssociatedDataset has no setter.
            AssociatedDataset = Target.ParentEditor.Dataset;

            // The handler is filtered to TypeReference changes and disposed together with the
            // editor.
            m_OnTypeChanged = Target.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(Value)), nameof(Target.TypeReference));

            m_ValueEditor = new Lazy<IViewModel>(() => SimplePropertyGrid.GenerateSingle(Target, TypeProperty,
                new SimplePropertyGridRules<string>
                {
                    View = new EditablePropertyViewWrapper<string>(new TypeSuggestingPropertyViewWrapper(new SimplePropertyView<string>(null, null), Target.ParentEditor.ParentEditor.TypeSelector)),
                    WriteabilityPredicate = _ => Target.WrappedItem.IsRootNode && EditingModes.Default.IsCurrent(),
                },
                new CommonWrappingRules<string>()));
        }

        internal HmiUserDataset AssociatedDataset { get; }

        public InstanceView Target { get; }
        public string Value => TypeProperty.Get(Target);

        public IViewModel ValueEditor => m_ValueEditor?.Value;

        public void Dispose()
        {
            if (m_ValueEditor?.IsValueCreated == true && ValueEditor is SimplePropertyView view)
                view.ResetRulesAndTarget();

            m_ValueEditor = null;
            m_OnTypeChanged?.Dispose();
            m_OnTypeChanged = null;
        }
        private IDisposable m_OnTypeChanged;
        private Lazy<IViewModel> m_ValueEditor;
    }
}
