/*
 * Presents a byte-array section: current bytes are read-only and pending write bytes are
 * read-write. Each accessor casts the wrapped section, so the section must be a ByteArraySection.
 * Model change notifications are mapped onto this view's properties.
 */
using System;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;

namespace RALROVO.SharkPLC.IDE.Views.AddressViewEditor.BlockSections
{
    public sealed class ByteArraySectionView : BlockSectionView
    {
        public ReadOnlyMemory<byte> Value => ((ByteArraySection)WrappedItem).Value;

        public Memory<byte> ValueToWrite
        {
            get => ((ByteArraySection)WrappedItem).ValueToWrite;
            set => ((ByteArraySection)WrappedItem).ValueToWrite = value;
        }

        internal ByteArraySectionView(BlockSection section, int orderIndex) : base(section, orderIndex)
        {
        }

        /// <summary>
        /// These four names match the model's property names, so they are re-raised unchanged.
        /// LastComm surfaces as DisplayValueLocalTime, and any other name is ignored.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(Value):
                case nameof(ValueToWrite):
                case nameof(Status):
                case nameof(IsWriteProcessed):
                    RaisePropertyChanged(propertyName);
                    break;

                case nameof(BlockSection.LastComm):
                    RaisePropertyChanged(nameof(DisplayValueLocalTime));
                    break;
            }
        }
    }
}
