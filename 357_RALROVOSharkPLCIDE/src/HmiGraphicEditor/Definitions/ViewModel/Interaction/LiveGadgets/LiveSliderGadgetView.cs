/*
 * Builds the live, interactive slider for a linked gadget. The constructor reads the range, look
 * and button settings from the gadget definition and splits the content area between two step
 * buttons and the slider, then InitializeView assembles the visual tree. That tree is a
 * border-colored rectangle under a centered, content-sized panel, which stacks the background, the
 * optional decrease and increase buttons and the slider. CreateSlider converts the configured
 * double range into the bound segment's numeric type through SliderRangeDispatcher. The buttons
 * step that slider through click commands, and the slider is kept in m_SliderView, which the
 * commands read and Dispose releases.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Elements;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Wrappers;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.ImageParser.TypeModel;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using ImageRotation = RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.ImageRotation;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.LiveGadgets;

public sealed class LiveSliderGadgetView : LinkedLiveGadgetBaseView
{
    #region Constructors

    public LiveSliderGadgetView(GadgetBase definition, object parent, HmiCommissioningContext context) : base(definition, parent, context)
    {
        // Each numeric setting takes the definition's value, else the property's own default, else
        // the literal given here, so an unset range with no property defaults becomes 0 to 100 in
        // steps of 1.
        MinValue = GetPropertyOrDefault(definition, GadgetProperties.MinValueProperty, 0);
        MaxValue = GetPropertyOrDefault(definition, GadgetProperties.MaxValueProperty, 100);
        StepValue = GetPropertyOrDefault(definition, GadgetProperties.StepValueProperty, 1);
        ValueVisible = GadgetProperties.ValueVisibleProperty.Get(definition);
        ShowTicks = GadgetProperties.ShowTicksProperty.Get(definition);
        SnapToTicks = GadgetProperties.SnapToTicksProperty.Get(definition);
        Orientation = GadgetProperties.FlowProperty.Get(definition);

        // Relies on the Flow enum ordering both horizontal members before the vertical ones;
        // reordering the enum would flip this test.
        IsFlowHorizontal = Orientation < Flow.BottomToTop;

        TrackColor = GadgetProperties.TrackColorProperty.Get(definition);
        TrackThickness = GadgetProperties.TrackThicknessProperty.Get(definition);
        AutomatedSpaces = GadgetProperties.AutomatedSpacesProperty.Get(definition);

        DecreaseButtonResource = HmiResourcesManager.Current.GetImageResource(GadgetProperties.DecreaseButtonSourceProperty.Get(definition));
        DecreaseButtonStretch = GadgetProperties.DecreaseButtonStretchProperty.Get(definition);
        IncreaseButtonResource = HmiResourcesManager.Current.GetImageResource(GadgetProperties.IncreaseButtonSourceProperty.Get(definition));
        IncreaseButtonStretch = GadgetProperties.IncreaseButtonStretchProperty.Get(definition);

        ButtonSize = GadgetProperties.ButtonWidthProperty.Get(definition);
        // Each button may take at most half the content along the flow axis and fills it across,
        // and the slider gets the rest. Example: horizontal flow, content 100 wide and ButtonSize
        // 60 gives buttons 50 wide (integer half) and a slider max(0, 100 - 2*50) = 0 wide; with
        // ButtonSize 20 the slider is 60 wide.
        CappedButtonWidth = IsFlowHorizontal
            ? Math.Min(ContentWidth / 2, ButtonSize)
            : ContentWidth;
        CappedButtonHeight = IsFlowHorizontal
            ? ContentHeight
            : Math.Min(ContentHeight / 2, ButtonSize);
        CappedSliderWidth = IsFlowHorizontal
            ? Math.Max(0, ContentWidth - CappedButtonWidth * 2)
            : ContentWidth;
        CappedSliderHeight = IsFlowHorizontal
            ? ContentHeight
            : Math.Max(0, ContentHeight - CappedButtonHeight * 2);

        InitializeView();
    }

    #endregion

    #region Public Properties

    public double MinValue { get; }
    public double MaxValue { get; }
    public double StepValue { get; }
    public bool ValueVisible { get; }
    public bool ShowTicks { get; }
    public bool SnapToTicks { get; }
    public Flow Orientation { get; }
    private bool IsFlowHorizontal { get; }
    public Color TrackColor { get; }
    public int TrackThickness { get; }
    public bool AutomatedSpaces { get; }
    public HmiImageResource DecreaseButtonResource { get; }
    public GadgetImageStretch DecreaseButtonStretch { get; }
    public HmiImageResource IncreaseButtonResource { get; }
    public GadgetImageStretch IncreaseButtonStretch { get; }
    public int ButtonSize { get; }
    private int CappedButtonWidth { get; }
    private int CappedButtonHeight { get; }
    private int CappedSliderWidth { get; }
    private int CappedSliderHeight { get; }

    #endregion

    #region Methods

    protected override void InitializeView()
    {
        // The outer panel covers the gadget's full bounds, and borderRect fills all of it behind
        // the centered, content-sized inner panel, so the rectangle shows only in the margin
        // around the content and acts as the border.
        var layout = new LayoutPanelView(new LayoutPanel())
        {
            Top = Top,
            Left = Left,
            Height = Height,
            Width = Width,
            GadgetName = "slider",
            MetadataTooltip = Tooltip,
        };

        var borderRect = new RectangleView(new Rectangle())
        {
            Fill = GetBrush(BorderColor),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            CornerRadius = CappedCornerRadius,
        };
        var innerLayout = new LayoutPanelView(new LayoutPanel())
        {
            Width = ContentWidth,
            Height = ContentHeight,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var bg = new RectangleView(new Rectangle())
        {
            Fill = GetBrush(Background),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0),
        };
        innerLayout.AddChild(bg);

        // m_SliderView must be assigned before CreateButtons, because the click commands built
        // there read this field.
        m_SliderView = CreateSlider();

        // Buttons are skipped when either capped button dimension is 0, for example ButtonSize 0.
        // In that case the slider size computed in the constructor already spans the whole content
        // along the flow axis.
        if (CappedButtonWidth > 0 && CappedButtonHeight > 0)
        {
            var (deButton, inButton) = CreateButtons(Definition, m_SliderView);
            innerLayout.AddChildren(deButton, inButton);
        }

        innerLayout.AddChild(m_SliderView);

        layout.AddChildren(borderRect, innerLayout);

        View = layout;
    }

    /// <summary>
    /// Returns the decrease and increase buttons as images wrapped with click commands.
    /// GetAlignments places them at the start and end of the flow, and each is sized to the capped
    /// button box; the commands act on m_SliderView.
    /// </summary>
    public (IHmiElementView, IHmiElementView) CreateButtons(GadgetBase definition, LiveValueSliderView sliderView)
    {
        (Aligment deAlign, Aligment inAlign) = GetAlignments();

        // Source uses ?. so a null image resource leaves that button without an image.
        var deImage = new ImageView()
        {
            ImageStretch = DecreaseButtonStretch.IsStretch(),
            VerticalAlignment = deAlign.Vertical,
            HorizontalAlignment = deAlign.Horizontal,
            ShowAlternateText = false,
            Source = DecreaseButtonResource?.Source,
        };
        var inImage = new ImageView()
        {
            ImageStretch = IncreaseButtonStretch.IsStretch(),
            VerticalAlignment = inAlign.Vertical,
            HorizontalAlignment = inAlign.Horizontal,
            ShowAlternateText = false,
            Source = IncreaseButtonResource?.Source,
        };
        UpdateImageSize(deImage, ButtonSize, ContentHeight, DecreaseButtonResource, DecreaseButtonStretch, ImageRotation.Degrees0);
        UpdateImageSize(inImage, ButtonSize, ContentHeight, IncreaseButtonResource, IncreaseButtonStretch, ImageRotation.Degrees0);

        // These calls size each image to the capped button box, which is the size the button
        // actually gets in the inner panel.
        UpdateImageSize(deImage, CappedButtonWidth, CappedButtonHeight, DecreaseButtonResource, DecreaseButtonStretch, ImageRotation.Degrees0);
        UpdateImageSize(inImage, CappedButtonWidth, CappedButtonHeight, IncreaseButtonResource, IncreaseButtonStretch, ImageRotation.Degrees0);

        // Clicking steps the slider one step down or up. Each command is enabled only while the
        // slider reports it can still move that way, and the lambdas read m_SliderView at click
        // time.
        var decrementButton = new InteractionWrapper(deImage, new RoutedCommandModel<object>(HmiInteractionCommands.Click, _ => m_SliderView.Step(-1), _ => m_SliderView.CanDecrement));
        var incrementButton = new InteractionWrapper(inImage, new RoutedCommandModel<object>(HmiInteractionCommands.Click, _ => m_SliderView.Step(+1), _ => m_SliderView.CanIncrement));

        return (decrementButton, incrementButton);
    }

    /// <summary>
    /// Mutable struct used only as a local in GetAlignments, where Set changes the variable in
    /// place. Its default leaves both alignments at the WPF enums' zero values, Left and Top.
    /// </summary>
    private struct Aligment
    {
        public HorizontalAlignment Horizontal { get; private set; }
        public VerticalAlignment Vertical { get; private set; }

        public void Set(HorizontalAlignment horizontal, VerticalAlignment vertical)
        {
            Horizontal = horizontal;
            Vertical = vertical;
        }
    }

    /// <summary>
    /// First item aligns the decrease button, second the increase button; for a bottom-to-top flow the decrease
    /// button sits at the bottom. Unlisted Flow values leave both at default alignment.
    /// </summary>
    private (Aligment Buttom, Aligment Right) GetAlignments()
    {
        Aligment bTop = default;
        Aligment bRight = default;

        // The decrease button goes at the flow's start and the increase button at its end; for
        // example, LeftToRight puts decrease at the left edge and increase at the right, both
        // vertically centered.
        switch (Orientation)
        {
            case Flow.BottomToTop:
                bTop.Set(HorizontalAlignment.Center, VerticalAlignment.Bottom);
                bRight.Set(HorizontalAlignment.Center, VerticalAlignment.Top);
                break;
            case Flow.TopToBottom:
                bTop.Set(HorizontalAlignment.Center, VerticalAlignment.Top);
                bRight.Set(HorizontalAlignment.Center, VerticalAlignment.Bottom);
                break;
            case Flow.LeftToRight:
                bTop.Set(HorizontalAlignment.Left, VerticalAlignment.Center);
                bRight.Set(HorizontalAlignment.Right, VerticalAlignment.Center);
                break;
            case Flow.RightToLeft:
                bTop.Set(HorizontalAlignment.Right, VerticalAlignment.Center);
                bRight.Set(HorizontalAlignment.Left, VerticalAlignment.Center);
                break;
        }

        return (bTop, bRight);
    }

    /// <summary>
    /// Typed visitor: DispatchTo on the numeric base type calls Dispatch with that type's CLR type.
    /// The stored double bounds and step are then converted to that type through saturating casts
    /// before the range is built, so the range works in the segment's own value type.
    /// </summary>
    private readonly struct SliderRangeDispatcher : IPrimitiveTypeDispatcher<ISliderRange>
    {
        private readonly double m_Min;
        private readonly double m_Max;
        private readonly double m_Step;
        public SliderRangeDispatcher(double min, double max, double step)
        {
            m_Min = min;
            m_Max = max;
            m_Step = step;
        }
        ISliderRange IPrimitiveTypeDispatcher<ISliderRange>.Dispatch<TClrType>(IPrimitiveType<TClrType> type)
        {
            var min = NumericOperations.SaturatingCast<TClrType>(m_Min);
            var max = NumericOperations.SaturatingCast<TClrType>(m_Max);
            var step = NumericOperations.SaturatingCast<TClrType>(m_Step);
            return SliderRanges.CreateSliderRange(min, max, step);
        }
    }

    public LiveValueSliderView CreateSlider()
    {
        // Only segments whose base type is numeric can drive a slider; any other type throws
        // NotSupportedException naming the type.
        if (Segment.Type.GetBaseType() is not INumericType baseType)
            throw new NotSupportedException($"Type is not supported for slider: {Segment!.Type.NameIdentifier}");

        var sliderRange = new SliderRangeDispatcher(MinValue, MaxValue, StepValue);
        var sliderRangeObject = baseType.DispatchTo<SliderRangeDispatcher, ISliderRange>(ref sliderRange);
        // The slider takes the capped size computed in the constructor and is centered in the
        // inner panel between the buttons.
        var view = new LiveValueSliderView(Segment!, sliderRangeObject, Orientation)
        {
            ShowTicks = ShowTicks,
            SnapToTicks = SnapToTicks,
            TrackThickness = TrackThickness,
            ValueVisible = ValueVisible,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Width = CappedSliderWidth,
            Height = CappedSliderHeight,
            TrackColor = GetBrush(TrackColor),
            StringFormat = Format,
        };

        return view;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static double GetPropertyOrDefault(GadgetBase definition, PropertyDefinitionBase<double?> prop, double fallback)
    {
        var value = prop.Get(definition);
        // A set value wins. Otherwise the property's DefaultValue is used, and the fallback only
        // when that is null too.
        return value != null ? value.Value : prop.DefaultValue ?? fallback;
    }

    public override void Dispose()
    {
        // Releases the slider and clears the field, then lets the base class release its resources.
        DisposeHelpers.Cleanup(ref m_SliderView);
        base.Dispose();
    }

    #endregion

    #region Fields

    /// <summary>
    /// Created in InitializeView, read by the button commands, and released and cleared in Dispose.
    /// </summary>
    private LiveValueSliderView m_SliderView;

    #endregion
}
