/*
 * Presents a coil section as a nullable boolean, with a read-only current value and a read-write
 * value to write. Each accessor casts the wrapped section, so it must be a CoilSection. Model
 * notifications are forwarded the same way as in the byte-array view.
 */
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;

namespace RALROVO.SharkPLC.IDE.Views.AddressViewEditor.BlockSections
{
    public sealed class CoilSectionView : BlockSectionView
    {
        public bool? Value => ((CoilSection)WrappedItem).Value;

        public bool? ValueToWrite
        {
            get => ((CoilSection)WrappedItem).ValueToWrite;
            set => ((CoilSection)WrappedItem).ValueToWrite = value;
        }

        internal CoilSectionView(BlockSection section, int orderIndex) : base(section, orderIndex)
        {
        }

        /// <summary>
        /// Value, ValueToWrite, Status and IsWriteProcessed share their names with the model and
        /// are forwarded as they are. LastComm is re-raised as DisplayValueLocalTime, and other
        /// names are dropped.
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
