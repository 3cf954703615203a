/*
 * Lowers a numeric segment's value by a fixed step, inside optional bounds. The constructor keeps
 * the step and bounds in a dispatcher struct. CanExecute and Execute each load the current data
 * into that struct and pass it by ref to the segment's resolved numeric type, which calls Dispatch
 * with the matching CLR type. A null result means nothing would change: CanExecute then returns
 * false and Execute writes nothing. Any other result becomes the segment's new ValueToWrite.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;

using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;

using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Actions
{
    public sealed class DecrementValueAction : NumericTypeActionBase
    {
        /// <summary>
        /// Kept mutable because DispatchTo takes it by ref and Data is overwritten before each
        /// dispatch.
        /// </summary>
        private DecrementDispatcher m_Dispatcher;

        public DecrementValueAction(ICommunicationValueSegment segment, double? minimum, double? maximum, double step)
            : base(segment)
        {
            m_Dispatcher = new DecrementDispatcher
            {
                Min  = minimum ,
                Max  = maximum ,
                Step = step
            };
        }

        public override bool CanExecute()
        {
            // A pending ValueToWrite wins over the last read Value, so a step starts from the
            // value about to be written; with neither present, Data is null and the action is
            // disabled.
            m_Dispatcher.Data = m_Segment.ValueToWrite?.Data ?? m_Segment.Value?.Data;

            return m_BaseType.DispatchTo<DecrementDispatcher, object>(ref m_Dispatcher) != null;
        }

        public override void Execute()
        {
            m_Dispatcher.Data = m_Segment.ValueToWrite?.Data ?? m_Segment.Value?.Data;

            var result = m_BaseType.DispatchTo<DecrementDispatcher, object>(ref m_Dispatcher);
            if(result != null)
                m_Segment.ValueToWrite = Value.Create(null, m_Segment.Type, result, m_Segment.Offset);
        }


        private struct DecrementDispatcher : IPrimitiveTypeDispatcher<object>
        {
            public double  Step;
            public double? Min;
            public double? Max;
            public object  Data;

            public object Dispatch<TClrType>(IPrimitiveType<TClrType> type) where TClrType : unmanaged
            {
                if(Data == null)
                    return null;

                // The 64-bit integer types use integer arithmetic because the double fallback
                // below cannot represent every integer above 2^53.
                if(typeof(TClrType) == typeof(ulong))
                {
                    var data  = Unsafe.Unbox<ulong>(Data);
                    var step  = Step.SaturatingCast<ulong>();
                    var min   = (Min ?? double.MinValue).SaturatingCast<ulong>();
                    var max   = (Max ?? double.MaxValue).SaturatingCast<ulong>();

                    // The subtraction may wrap. For ulong data 2 and step 5 the result wraps to a
                    // value above 2, which the next test catches and replaces with min.
                    var value = unchecked (data - step);
                    if(value > data)
                        value = min;

                    // A zero step leaves data unchanged and yields null.
                    if(value == data)
                        return null;

                    return value.Clamp(min, max);
                }

                if(typeof(TClrType) == typeof(long))
                {
                    var data  = Unsafe.Unbox<long>(Data);
                    var step  = Step.SaturatingCast<long>();
                    var min   = (Min ?? double.MinValue).SaturatingCast<long>();
                    var max   = (Max ?? double.MaxValue).SaturatingCast<long>();

                    var value = unchecked (data - step);
                    if(value > data)
                        value = min;

                    if(value == data)
                        return null;

                    return value.Clamp(min, max);
                }

                if(typeof(TClrType) == typeof(double))
                {
                    var data  = Unsafe.Unbox<double>(Data);
                    var min   = Min ?? double.MinValue;
                    var max   = Max ?? double.MaxValue;

                    var value = (data - Step).Clamp(min, max);
                    if(data == value)
                        return null;

                    return typeof(TClrType) == typeof(double) ? (object) value : value.SaturatingCast<TClrType>();
                }

                var boxed = Convert.ToDouble(Data, CultureInfo.InvariantCulture);
                {
                    var min   = Min ?? double.MinValue;
                    var max   = Max ?? double.MaxValue;

                    var value = (boxed - Step).Clamp(min, max);
                    if(boxed == value)
                        return null;

                    return typeof(TClrType) == typeof(double) ? (object) value : value.SaturatingCast<TClrType>();
                }

            }
        }
    }
}
