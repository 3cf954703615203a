/*
 * Chooses the type-column cell for a type editor row: a dedicated cell view for type nodes,
 * fields, members and bit flags, and the shared placeholder for any other row. Cases are tested in
 * order, and the first match wins.
 */
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Views.AddressViewEditor;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor.CellEditors
{
    internal static class TypeViewFactory
    {
        public static IViewModel Create(ITypeEditorEntryView row)
        {
            switch (row)
            {
                case TypeNodeView node:
                    return new TypeNodeTypeCellView(node);
                case FieldView field:
                    return new FieldTypeCellView(field);
                case MemberView member:
                    return new MemberValueCellView(member);
                case BitFlagView bitflag:
                    return new BitFlagTypeCellView(bitflag);
                default:
                    return PlaceholderView.Instance;
            }
        }
    }
}
