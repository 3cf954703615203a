/*
 * Picks the value-cell view model for a block section. Coil sections get a coil view, and
 * byte-array sections get a byte-array view made generic over the nullable CLR type of their data
 * type. Any other kind throws.
 */
namespace RALROVO.SharkPLC.IDE.Views.AddressViewEditor.BlockSections
{
    using System;

    using Definitions.ModelAddressView;
    using Definitions.ModelAddressView.DataModel;

    public static class BlockSectionValueView
    {
        public static ApplicationModel.IViewModel Create(BlockSectionView view, ByteFormat format = ByteFormat.Custom)
        {
            if (view is CoilSectionView coilView)
            {
                return new CoilSectionValueView(coilView, format);
            }

            if (view is ByteArraySectionView byteAraryView)
            {
                Type clrType = ConversionUtils.GetClrType(view.Type);
                // MakeGenericType throws unless the CLR type is a value type.
                Type nullableType = typeof(Nullable<>).MakeGenericType(clrType);
                Type genericViewType = typeof(ByteArraySectionValueView<>).MakeGenericType(nullableType);

                return Activator.CreateInstance(genericViewType, byteAraryView, format) as ApplicationModel.IViewModel;
            }

            throw new InvalidCastException();
        }
    }
}
