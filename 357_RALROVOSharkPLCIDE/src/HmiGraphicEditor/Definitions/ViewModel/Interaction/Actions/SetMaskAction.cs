/*
 * Writes selected bits of a segment's value: bits set in Mask take their state from Value, and all
 * other bits keep the current data. Execute reads the pending or current data, passes it through a
 * 64-bit scratch word in MaskDispatcher, and stores the merged result as ValueToWrite.
 */
using System.Runtime.CompilerServices;

using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;

using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;


namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Actions
{
    public sealed class SetMaskAction : NumericTypeActionBase
    {
        private MaskDispatcher m_Dispatcher;

        public SetMaskAction(ICommunicationValueSegment segment, ulong value, ulong mask)
            : base(segment)
        {
            m_Dispatcher = new MaskDispatcher { Value = value, Mask = mask };
        }

        /// <summary>
        /// Value is the mapping's AndMask and Mask is the complement of NopMask, so bits set in
        /// NopMask are never touched.
        /// </summary>
        public SetMaskAction(ICommunicationValueSegment segment, IStateMapping mapping)
            : this(segment, mapping.AndMask, ~mapping.NopMask)
        {
        }

        /// <summary>
        /// Checks only that some data exists; it does not run the dispatcher.
        /// </summary>
        public override bool CanExecute() => m_Segment.Value?.Data != null || m_Segment.ValueToWrite?.Data != null;

        public override void Execute()
        {
            // Like increment and decrement, a pending write is preferred over the read value
            // here.
            m_Dispatcher.Data = m_Segment.ValueToWrite?.Data ?? m_Segment.Value?.Data;

            var result = m_BaseType.DispatchTo<MaskDispatcher, object>(ref m_Dispatcher);

            if(result == null)
                return;

            m_Segment.ValueToWrite = Value.Create(null, m_Segment.Type, result, m_Segment.Offset);
        }


        private struct MaskDispatcher : IPrimitiveTypeDispatcher<object>
        {
            public ulong Mask;
            public ulong Value;
            public object Data;

            public object Dispatch<TClrType>(IPrimitiveType<TClrType> type) where TClrType : unmanaged
            {
                if(Data == null)
                    return null;

                // A decimal is 16 bytes and cannot fit the 8-byte scratch word.
                if(typeof(TClrType) == typeof(decimal))
                    return null;

                var value = 0ul;

                Unsafe.As<ulong,TClrType>(ref value) = Unsafe.Unbox<TClrType>(Data);

                // Bitwise merge example: value 1010, Value 0101 and Mask 0011 give (1111 & 0011) =
                // 0011, and 1010 ^ 0011 = 1001, taking the low two bits from Value.
                var boxed = value ^ ((value ^ Value) & Mask);

                return Unsafe.As<ulong, TClrType>(ref boxed);
            }
        }
    }
}
