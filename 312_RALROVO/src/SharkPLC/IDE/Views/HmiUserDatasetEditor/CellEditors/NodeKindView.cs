/*
 * Supplies the kind column of the type editor. KindViewFactory picks a cell per row type: an
 * editable kind selector for type nodes, fixed translated labels for fields, members and bit
 * flags, and the shared placeholder for anything else. s_KindMetadata holds translated labels for
 * TypeKind values, with a translated "n/a" fallback. NodeKindView edits the node's Kind through a
 * temporary property, offers only AvailableKinds as choices, and re-raises Value whenever Kind
 * changes.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.IDE.Views.AddressViewEditor;
using System;

using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;
namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor.CellEditors
{
    internal static class KindViewFactory
    {
        /// <summary>
        /// Maps each listed TypeKind to a translated label; LocalizationFallback supplies the text
        /// used for a value without an entry.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        internal static readonly MetadataDefinition s_KindMetadata = MetadataDefinition.Create(typeof(TypeKind),
            MetadataBaseProperties.LocalizationDictionary, new System.Collections.Generic.Dictionary<object, string>
            {
                { TypeKind.Native, RALROVO.Core.Gettext.GT._("Native") },
                { TypeKind.Enum, RALROVO.Core.Gettext.GT._("Enum") },
                { TypeKind.Struct, RALROVO.Core.Gettext.GT._("Struct") },
                { TypeKind.BitFlags, RALROVO.Core.Gettext.GT._("Bit Flags") },
                { TypeKind.Transform, RALROVO.Core.Gettext.GT._("Transform") },
                { TypeKind.Derived, RALROVO.Core.Gettext.GT._("Derived") },
            },
            MetadataBaseProperties.LocalizationFallback, RALROVO.Core.Gettext.GT._("n/a")
        );

        /// <summary>
        /// Cases are tested in order, and the first matching pattern decides the cell.
        /// </summary>
        internal static RALROVO.ApplicationModel.IViewModel Create(ITypeEditorEntryView entryView)
        {
            switch (entryView)
            {
                case TypeNodeView nodeView:
                    return new NodeKindView(nodeView);
                case FieldView _:
                    return new SimpleKindDisplay(RALROVO.Core.Gettext.GT._("Field"));
                case MemberView _:
                    // Member rows are labelled "State", not "Member".
                    return new SimpleKindDisplay(RALROVO.Core.Gettext.GT._("State"));
                case BitFlagView _:
                    return new SimpleKindDisplay(RALROVO.Core.Gettext.GT._("Flag"));
                default:
                    // Rows of any other type get the shared placeholder instance rather than a new
                    // view.
                    return PlaceholderView.Instance;
            }
        }
    }

    internal sealed class NodeKindView : ViewModelBase, IDisposable
    {
        internal static readonly TemporaryPropertyDefinition<TypeKind, TypeNodeView> KindProperty = new TemporaryPropertyDefinition<TypeKind, TypeNodeView>(
            "Temporary.Node.Kind",
            target => target.Kind,
            (target, value) => target.Kind = value);

        /// <summary>
        /// Native and Derived are not offered, so the selector lists these four kinds even when a
        /// node currently reports one of the others.
        /// </summary>
        internal static readonly TypeKind[] AvailableKinds = { TypeKind.Struct, TypeKind.Enum, TypeKind.BitFlags, TypeKind.Transform
        };

        public NodeKindView(TypeNodeView nodeView)
        {
            Target = nodeView;
            // The enumerated wrapper takes its choices from OptionGenerator, and the editable
            // wrapper sits outermost.
            m_ValueEditor = new Lazy<IViewModel>(() => SimplePropertyGrid.GenerateSingle(Target, KindProperty,
                new SimplePropertyGridRules<TypeKind>
                {
                    View = new EditablePropertyViewWrapper<TypeKind>(new EnumeratedPropertyViewWrapper<TypeKind>(new SimplePropertyView<TypeKind>(null, null))),
                    OptionGenerator = _ => AvailableKinds,
                },
                new CommonWrappingRules<TypeKind>()));

            // The handler fires only for Kind changes; the returned subscription is kept so
            // Dispose can detach it.
            m_OnKindChanged = Target.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(Value)), nameof(Target.Kind));
        }

        public TypeNodeView Target { get; }
        /// <summary>
        /// Reads the current kind and turns it into its translated label.
        /// </summary>
        public string Value => KindProperty.Get(Target).GetLocalized();

        public IViewModel ValueEditor => m_ValueEditor?.Value;

        public void Dispose()
        {
            // Only an AggregablePropertyView editor is reset; the lazy editor and the Kind
            // subscription are then dropped in every case.
            if (ValueEditor is AggregablePropertyView<TypeKind>  agg)
                agg.ResetRulesAndTarget();

            m_ValueEditor = null;
            m_OnKindChanged?.Dispose();
            m_OnKindChanged = null;
        }

        private IDisposable m_OnKindChanged;
        private Lazy<IViewModel> m_ValueEditor;
    }
}
