using System;
using System.Windows.Media;
using System.Windows.Controls;

using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;

using RALROVO.SharkPLC.ImageParser;

using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel;
using RALROVO.SharkPLC.IDE.Refactor;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Elements
{
    /// <summary>
    ///   ViewModel for a value slider bound to a live value.
    /// </summary>
    /// <remarks>
    ///   <para>
    ///     The Model is an <see cref="ICommunicationValueSegment"/>, providing the value used to
    ///     display this element and, if available, a mechanism for writing the value back, allowing
    ///     the user to modify it.
    ///   </para>
    ///   <para>
    ///     Additionally, since the element is writable only as long as the communication
    ///     endpoint is online, the view-model also subscribes to the state of the <see
    ///     cref="ICommunicationValueNode" /> that "owns" the wrapped segment to track the state of
    ///     the editor at all times.
    ///   </para>
    /// </remarks>
    public sealed class LiveValueSliderView : HmiElementView<ValueSliderBase>, IDisposable
    {
        private readonly ICommunicationValueSegment m_Segment;
        private readonly ISliderRange               m_Range;
        private readonly double                     m_StepSize;

        private object                    m_Value;
        private bool                      m_IsEditable;
        private IDisposable               m_StatusSubscription;
        private IDisposable               m_SegmentSubscription;

        public LiveValueSliderView
        (
            ICommunicationValueSegment segment,
            ISliderRange               range,
            Flow                       flow
        )
            : base(new DummySliderBase())
        {
            // Before anything else, store the value segment, the slider range and compute the step
            // size, so they are available even if some elements of the properties are not defined.
            m_Segment  = segment;
            m_Range    = range;
            // SnapToTicks is read here, inside the constructor, before any initializer can set it,
            // so on this path the tick step is used only if the property already holds true;
            // otherwise the slider's own step applies.
            m_StepSize = SnapToTicks ? range.CalculateTicks().Step ?? Range.SliderStep : Range.SliderStep;

            // The horizontal flows lay the slider out horizontally; every other flow is vertical.
            OrientationWpf         = flow == Flow.RightToLeft || flow == Flow.LeftToRight
                ? Orientation.Horizontal
                : Orientation.Vertical;
            // Right-to-left and top-to-bottom run the value against the slider's default direction
            // (left to right, bottom to top), so the slider reverses for exactly those two flows.
            IsDirectionReversed    = flow == Flow.RightToLeft || flow == Flow.TopToBottom;

            var white             = System.Windows.Media.Brushes.White;
            // A frozen brush can be shared across threads and needs no change tracking; freezing
            // is skipped when the brush cannot be frozen.
            if(white.CanFreeze)
                white.Freeze();
            PickerColor           = white;

            // Only Modbus segments get live updates, editing and a write path; for any other
            // segment WriteCallback stays null and IsEditable stays false.
            if(m_Segment is ModbusValueSegment modbusSegment)
            {
                m_StatusSubscription  = modbusSegment.Owner.AddPropertyChangedHandler
                (
                    self =>
                    {
                        // Editing is allowed while the owning node is not flagged Offline.
                        IsEditable = ! self.Status.HasFlag(RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel.CommunicationModel.StatusFlags.IsCommError);
                    },
                    "Status"
                );

                m_SegmentSubscription = modbusSegment.AddPropertyChangedHandler
                (
                    (self, name) =>
                    {
                        if(name == "Value" || name == "ValueToWrite")
                        {
                            // A pending write takes precedence over the last read value, so the
                            // slider shows what is about to be sent rather than jumping back
                            // before the device confirms it.
                            Value value = self.ValueToWrite ?? self.Value;
                            DomainValue = value.Data;
                        }
                    },
                    "Value",
                    "ValueToWrite"
                );
                DomainValue = (modbusSegment.ValueToWrite ?? modbusSegment.Value)?.Data;

                // Writes go through ValueToWrite at the segment's own type and offset; the device
                // value itself is not touched here.
                WriteCallback = value => modbusSegment.ValueToWrite = Value.Create(null, m_Segment.Type, value, m_Segment.Offset);
                // Sets the starting state, because the handler above fires only on later Status
                // changes.
                IsEditable    = ! modbusSegment.Owner.Status.HasFlag(RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel.CommunicationModel.StatusFlags.IsCommError);
            }

        }

        #region Appearance Properties

        public bool ShowTicks { get; set; }

        public bool SnapToTicks { get; set; }

        /// <summary>
        ///   The thickness of the trackbar, in DIPs
        /// </summary>
        public int TrackThickness { get; set; }

        public bool ValueVisible { get; set; }

        public string StringFormat { get; set; }

        public SolidColorBrush TrackColor { get; set; }

        public SolidColorBrush PickerColor { get; set; }

        public Orientation OrientationWpf { get; set; }

        public bool IsDirectionReversed { get; set; }

        #endregion

        public ISliderRange Range => m_Range;

        public Action<object> WriteCallback { get; }

        public bool IsEditable
        {
            get => m_IsEditable;
            set => ChangeProperty(ref m_IsEditable, value);
        }

        public object DomainValue
        {
            get => m_Value;
            set => ChangeProperty(ref m_Value, value);
        }

        public bool CanIncrement => IsEditable && CanStep(+1);

        public bool CanDecrement => IsEditable && CanStep(-1);

        public void Step(int count)
        {
            // Stepping requires an editable element, a range and a known value; a count of zero
            // returns without writing.
            if (! IsEditable || Range == null || DomainValue == null || count == 0)
                return;

            double edge = Range.ToSlider(DomainValue);
            // The current value is snapped to the step grid before moving, then clamped. Example:
            // minimum 0, step 5, current 12 aligns to 10, so Step(+1) gives 15, not 17.
            double next = Math.Min(Math.Max(Align(edge) + count * m_StepSize, Range.SliderMinimum), Range.SliderMaximum);

            object value = Range.FromSlider(next);
            // Nothing is written when conversion back from slider units gives the same value, such
            // as when already at a limit.
            if (object.Equals(value, DomainValue))
                return;

            WriteCallback.Invoke(value);
        }

        private double Align(double sliderValue)
        {
            double origin = Range.SliderMinimum;
            // Rounds to the nearest grid point counted from SliderMinimum. Example: origin 2, step
            // 4, value 9 gives round(1.75) = 2 and returns 10.
            double times  = Math.Round(  (sliderValue - origin) / m_StepSize  );
            return origin  +  (  times * m_StepSize  );
        }


        public bool CanStep(int direction)
        {
            if (Range == null || DomainValue == null)
                return false;

            double value = Align(Range.ToSlider(DomainValue));

            // Direction zero or below tests against the minimum; the aligned value is compared, so
            // a value just under the maximum that rounds up to it already counts as unable to
            // increment.
            return direction <= 0 ? value > Range.SliderMinimum : value < Range.SliderMaximum;
        }

        #region IDisposable Support

        public void Dispose()
        {
            DisposeHelpers.Cleanup
                (
                    ref m_StatusSubscription,
                    ref m_SegmentSubscription
                );
        }

        #endregion

        protected override void OnPropertyChanged(string propertyName)
        {
            // CanIncrement and CanDecrement are computed properties, so their change has to be
            // raised whenever one of their inputs changes.
            if(propertyName == nameof(DomainValue) || propertyName == nameof(IsEditable))
            {
                RaisePropertyChanged(nameof(CanIncrement));
                RaisePropertyChanged(nameof(CanDecrement));
            }
        }

        /// <summary>
        /// Placeholder model for the base class; this view takes its data from the segment, not
        /// from a ValueSliderBase.
        /// </summary>
        private sealed class DummySliderBase : ValueSliderBase
        {
            public override Type ValueType { get; }

            public override string DefaultName { get; }
        }
    }
}
