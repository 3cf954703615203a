/*
 * Raises a numeric segment's value by a fixed step, capped by an optional minimum and maximum.
 * CanExecute and Execute both refresh the Data field of the stored dispatcher and dispatch it
 * through the resolved numeric type, so one computation decides both whether the action is enabled
 * and what gets written. Execute does nothing when the dispatch returns null. Otherwise it wraps
 * the result with Value.Create, using the segment's type and offset, and assigns it to
 * ValueToWrite.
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
    public sealed class IncrementValueAction : NumericTypeActionBase
    {
        /// <summary>
        /// State shared between CanExecute and Execute: step and bounds are set once, Data on every
        /// call.
        /// </summary>
        private IncrementDispatcher m_Dispatcher;

        public IncrementValueAction(ICommunicationValueSegment segment, double? minimum, double? maximum, double step)
            : base(segment)
        {
            m_Dispatcher = new IncrementDispatcher
            {
                Min  = minimum ,
                Max  = maximum ,
                Step = step
            };
        }

        public override bool CanExecute()
        {
            m_Dispatcher.Data = m_Segment.ValueToWrite?.Data ?? m_Segment.Value?.Data;

            return m_BaseType.DispatchTo<IncrementDispatcher, object>(ref m_Dispatcher) != null;
        }

        public override void Execute()
        {
            // Data is read again rather than reused from CanExecute, so the result reflects the
            // segment as it is now. ValueToWrite is preferred, so repeated steps accumulate on the
            // pending write that the previous Execute stored.
            m_Dispatcher.Data = m_Segment.ValueToWrite?.Data ?? m_Segment.Value?.Data;

            var result = m_BaseType.DispatchTo<IncrementDispatcher, object>(ref m_Dispatcher);
            if(result != null)
                m_Segment.ValueToWrite = Value.Create(null, m_Segment.Type, result, m_Segment.Offset);
        }


        private struct IncrementDispatcher : IPrimitiveTypeDispatcher<object>
        {
            public double  Step;
            public double? Min;
            public double? Max;
            public object  Data;

            public object Dispatch<TClrType>(IPrimitiveType<TClrType> type) where TClrType : unmanaged
            {
                if(Data == null)
                    return null;

                if(typeof(TClrType) == typeof(ulong))
                {
                    var data  = Unsafe.Unbox<ulong>(Data);
                    var step  = Step.SaturatingCast<ulong>();
                    var min   = (Min ?? double.MinValue).SaturatingCast<ulong>();
                    var max   = (Max ?? double.MaxValue).SaturatingCast<ulong>();

                    // The unchecked addition can wrap. For ulong data at ulong.MaxValue and step 1
                    // the sum wraps to 0, which is smaller than data, so max takes its place.
                    var value = unchecked (data + step);
                    if(value < data)
                        value = max;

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

                    var value = unchecked (data + step);
                    if(value < data)
                        value = max;

                    // With step 0 the sum equals data, and the null result disables the action.
                    if(value == data)
                        return null;

                    return value.Clamp(min, max);
                }

                if(typeof(TClrType) == typeof(double))
                {
                    var data  = Unsafe.Unbox<double>(Data);
                    var min   = Min ?? double.MinValue;
                    var max   = Max ?? double.MaxValue;

                    // Min and Max are applied to the sum before comparing, so a result that is
                    // identical to data after Clamp returns null.
                    var value = (data + Step).Clamp(min, max);
                    if(data == value)
                        return null;

                    return typeof(TClrType) == typeof(double) ? (object) value : value.SaturatingCast<TClrType>();
                }

                // Fallback for every CLR type besides ulong, long and double. The arithmetic runs
                // in double, and SaturatingCast converts the clamped sum back to TClrType before
                // it is boxed as the result.
                var boxed = Convert.ToDouble(Data, CultureInfo.InvariantCulture);
                {
                    var min   = Min ?? double.MinValue;
                    var max   = Max ?? double.MaxValue;

                    var value = (boxed + Step).Clamp(min, max);
                    if(boxed == value)
                        return null;

                    return typeof(TClrType) == typeof(double) ? (object) value : value.SaturatingCast<TClrType>();
                }

            }
        }
    }
}
