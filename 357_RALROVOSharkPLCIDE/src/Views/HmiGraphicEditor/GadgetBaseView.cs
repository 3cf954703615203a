using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction;
using Color = System.Windows.Media.Color;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// Editor view model of one gadget on a graphic page: the gadget's geometry and style read from
    /// its properties (as the SCADA export's SchemaGadgetScadaView (156) reads them; set where
    /// callers set them),
    /// the visual parts each gadget kind builds in <see cref="InitializeView"/> and publishes as
    /// <see cref="View"/>, and the HMI data (399) the export takes from them (<see cref="GetHmiData"/>).
    /// Written from its subclasses (the class never came).
    /// </summary>
    public abstract class GadgetBaseView : ModelViewModel<GadgetBase>, IGraphicGadgetView
    {
        private IHmiElementView m_View;
        private bool m_IsSelected;
        private bool m_Moving;
        private bool m_CanBeSelected = true;
        private bool m_IsParentGroupSelected;
        private bool m_IsInPreview;

        protected GadgetBaseView(GadgetBase gadget, object parent)
            : base("editor", gadget)
        {
            ParentInfo = new ParentInfo<object> { Parent = parent };
        }

        public IParentInfo<object> ParentInfo { get; set; }

        /// <summary>The HMI data of the gadget: the element its parts wrap; null for a view that exports none
        /// (the page's export leaves it out).</summary>
        public virtual HmiElement GetHmiData() => null;

        /// <summary>Builds the gadget's visual parts from its current properties.</summary>
        protected virtual void InitializeView()
        {
        }

        /// <summary>The root of the gadget's visual parts.</summary>
        public IHmiElementView View
        {
            get => m_View;
            set => DoPropertyChange(ref m_View, nameof(View), value);
        }

        public string Name
        {
            get => GadgetProperties.NameProperty.Get(WrappedItem);
            set => GadgetProperties.NameProperty.Set(WrappedItem, value);
        }

        public string Tooltip => GadgetProperties.TooltipProperty.Get(WrappedItem);

        public int Width
        {
            get => GadgetProperties.WidthProperty.Get(WrappedItem);
            set => GadgetProperties.WidthProperty.Set(WrappedItem, value);
        }

        public int Height
        {
            get => GadgetProperties.HeightProperty.Get(WrappedItem);
            set => GadgetProperties.HeightProperty.Set(WrappedItem, value);
        }

        public int MinWidth => GadgetProperties.MinWidthProperty.Get(WrappedItem);

        public int MinHeight => GadgetProperties.MinHeightProperty.Get(WrappedItem);

        public int Top
        {
            get => GadgetProperties.TopProperty.Get(WrappedItem);
            set => GadgetProperties.TopProperty.Set(WrappedItem, value);
        }

        /// <summary>
        /// Bottom and Right are derived from Top/Left plus size; setting them moves the gadget and
        /// keeps its size.
        /// </summary>
        public int Bottom
        {
            get => Top + Height;
            set => Top = value - Height;
        }

        public int Left
        {
            get => GadgetProperties.LeftProperty.Get(WrappedItem);
            set => GadgetProperties.LeftProperty.Set(WrappedItem, value);
        }

        public int Right
        {
            get => Left + Width;
            set => Left = value - Width;
        }

        public int ZIndex
        {
            get => GadgetProperties.ZIndexProperty.Get(WrappedItem);
            set => GadgetProperties.ZIndexProperty.Set(WrappedItem, value);
        }

        /// <summary>
        /// Border is subtracted on both sides, so a 100 wide gadget with a capped border of 3 has 94
        /// content width.
        /// </summary>
        public virtual int ContentWidth => Width - 2 * CappedBorderThickness;

        public virtual int ContentHeight => Height - 2 * CappedBorderThickness;

        public Color Background
        {
            get => GadgetProperties.BackgroundProperty.Get(WrappedItem);
            set => GadgetProperties.BackgroundProperty.Set(WrappedItem, value);
        }

        public Color BorderColor => GadgetProperties.BorderColorProperty.Get(WrappedItem);

        public int BorderThickness => GadgetProperties.BorderThicknessProperty.Get(WrappedItem);

        /// <summary>The border never exceeds half the smaller side, so the content size cannot go negative.</summary>
        public virtual int CappedBorderThickness => Math.Min(BorderThickness, Math.Min(Width, Height) / 2);

        public int CornerRadius => GadgetProperties.CornerRadiusProperty.Get(WrappedItem);

        /// <summary>A radius above half the smaller side (rounded down) is cut down to it.</summary>
        public virtual int CappedCornerRadius => Math.Min(CornerRadius, Math.Min(Width, Height) / 2);

        public string FontFamily => GadgetProperties.FontFamilyProperty.Get(WrappedItem);

        public int FontSize => GadgetProperties.FontSizeProperty.Get(WrappedItem);

        public bool BoldText => GadgetProperties.BoldTextProperty.Get(WrappedItem);

        public bool ItalicText => GadgetProperties.ItalicTextProperty.Get(WrappedItem);

        public Color Foreground => GadgetProperties.ForegroundProperty.Get(WrappedItem);

        public VerticalAlignment VerticalAlignment => GadgetProperties.VerticalAlignmentProperty.Get(WrappedItem);

        public HorizontalAlignment HorizontalAlignment => GadgetProperties.HorizontalAlignmentProperty.Get(WrappedItem);

        public VerticalAlignment ImageVerticalAlignment => GadgetProperties.ImageVerticalAlignmentProperty.Get(WrappedItem);

        public HorizontalAlignment ImageHorizontalAlignment => GadgetProperties.ImageHorizontalAlignmentProperty.Get(WrappedItem);

        public GadgetImageStretch Stretch => GadgetProperties.StretchProperty.Get(WrappedItem);

        public string Format => GadgetProperties.FormatProperty.Get(WrappedItem);

        public string Unit => GadgetProperties.UnitProperty.Get(WrappedItem);

        public bool Moving
        {
            get => m_Moving;
            set => DoPropertyChange(ref m_Moving, nameof(Moving), value);
        }

        public bool CanBeSelected
        {
            get => m_CanBeSelected;
            set => DoPropertyChange(ref m_CanBeSelected, nameof(CanBeSelected), value);
        }

        public virtual bool CanBeResized => true;

        public Guid ParentGroupId
        {
            get => GadgetProperties.ParentGroupIdProperty.Get(WrappedItem);
            set => GadgetProperties.ParentGroupIdProperty.Set(WrappedItem, value);
        }

        public bool IsParentGroupSelected
        {
            get => m_IsParentGroupSelected;
            set => DoPropertyChange(ref m_IsParentGroupSelected, nameof(IsParentGroupSelected), value);
        }

        public bool IsSelected
        {
            get => m_IsSelected;
            set
            {
                if (DoPropertyChange(ref m_IsSelected, nameof(IsSelected), value))
                {
                    if (value) OnSelected();
                    else OnDeselected();
                }
            }
        }

        public virtual bool IsSelectionSource => true;

        public virtual IGraphicGadgetView SelectRedirect => null;

        public bool HasError
        {
            get => WrappedItem.HasError;
            set => WrappedItem.HasError = value;
        }

        public bool HasWarning
        {
            get => WrappedItem.HasWarning;
            set => WrappedItem.HasWarning = value;
        }

        protected virtual void OnSelected()
        {
        }

        protected virtual void OnDeselected()
        {
        }

        public virtual void OnDeleted()
        {
        }

        public virtual void ExportStarted()
        {
        }

        public virtual void ExportFinished()
        {
        }

        public virtual bool CanCopy() => true;

        public virtual bool CanDelete() => true;

        public bool IsInPreview => m_IsInPreview;

        public virtual void StartPreview()
        {
            m_IsInPreview = true;
        }

        public virtual void CommitPreview()
        {
            m_IsInPreview = false;
        }

        /// <summary>Releases what the gadget's parts hold (subscriptions, images).</summary>
        protected virtual void OnDisposing()
        {
        }

        public void Dispose()
        {
            OnDisposing();
        }

        // The drawing helpers the parts share with the live view.
        public static SolidColorBrush GetBrush(Color color) => LiveGadgetBaseView.GetBrush(color);

        public static void UpdateImageSize(ImageView imageView, int desiredWidth, int desiredHeight, HmiImageResource image, GadgetImageStretch stretch, ImageRotation rotation)
            => LiveGadgetBaseView.UpdateImageSize(imageView, desiredWidth, desiredHeight, image, stretch, rotation);

        public static int GetAbsoluteTop(GadgetBase gadget) => LiveGadgetBaseView.GetAbsoluteTop(gadget);

        public static int GetAbsoluteLeft(GadgetBase gadget) => LiveGadgetBaseView.GetAbsoluteLeft(gadget);

        /// <summary>The page view the gadget is drawn on (its parent), null outside a page.</summary>
        public IGraphicEditorGraphicPageView PageView => ParentInfo?.Parent as IGraphicEditorGraphicPageView;

        /// <summary>
        /// The elementary type of the variable the gadget's link property names (from the
        /// controller's image), or the fallback when the link gives none.
        /// </summary>
        protected static ElementaryType GetElementaryTypeForLink(IGraphicGadgetView view, PropertyDefinitionBase<HmiLinkBase> linkProperty, ElementaryType fallback)
        {
            var link = linkProperty.Get(view.WrappedItem);
            if (link != null && LinkHelpers.TryGetTypeSection(link, out var typeSection) && typeSection.TryGetElementaryTypeKind(out ElementaryType.Kind kind))
                return ElementaryType.GetType(kind);
            return fallback;
        }

        /// <summary>The action that sets a bool variable to the value (its variable and event are set by the caller).</summary>
        public static IOnEventVariableAction CreateBoolSetValueAction(bool value) => new BoolSetValueAction { Value = value };

        /// <summary>
        /// The HMI data's typed actions of each numeric elementary type: set a value, increment,
        /// decrement, and the text input of a value (399's classes, one a type).
        /// </summary>
        private static readonly Dictionary<ElementaryType.Kind, (Func<ISetValueAction> Set, Func<IIncrementValueAction> Increment, Func<IDecrementValueAction> Decrement, Func<IInputSetValueAction> Input)> m_NumericActions =
            new Dictionary<ElementaryType.Kind, (Func<ISetValueAction>, Func<IIncrementValueAction>, Func<IDecrementValueAction>, Func<IInputSetValueAction>)>
            {
                [ElementaryType.Kind.SINT] = (() => new SintSetValueAction(), () => new SintIncrementValueAction(), () => new SintDecrementValueAction(), () => new TextInputSintSetValueAction()),
                [ElementaryType.Kind.INT] = (() => new IntSetValueAction(), () => new IntIncrementValueAction(), () => new IntDecrementValueAction(), () => new TextInputIntSetValueAction()),
                [ElementaryType.Kind.DINT] = (() => new DintSetValueAction(), () => new DintIncrementValueAction(), () => new DintDecrementValueAction(), () => new TextInputDintSetValueAction()),
                [ElementaryType.Kind.LINT] = (() => new LIntSetValueAction(), () => new LintIncrementValueAction(), () => new LintDecrementValueAction(), () => new TextInputLintSetValueAction()),
                [ElementaryType.Kind.USINT] = (() => new UsintSetValueAction(), () => new UsintIncrementValueAction(), () => new UsintDecrementValueAction(), () => new TextInputUsintSetValueAction()),
                [ElementaryType.Kind.UINT] = (() => new UintSetValueAction(), () => new UintIncrementValueAction(), () => new UintDecrementValueAction(), () => new TextInputUintSetValueAction()),
                [ElementaryType.Kind.UDINT] = (() => new UdintSetValueAction(), () => new UdintIncrementValueAction(), () => new UdintDecrementValueAction(), () => new TextInputUdintSetValueAction()),
                [ElementaryType.Kind.ULINT] = (() => new UlintSetValueAction(), () => new UlintIncrementValueAction(), () => new UlintDecrementValueAction(), () => new TextInputUlintSetValueAction()),
                [ElementaryType.Kind.REAL] = (() => new RealSetValueAction(), () => new RealIncrementValueAction(), () => new RealDecrementValueAction(), () => new TextInputRealSetValueAction()),
                [ElementaryType.Kind.LREAL] = (() => new LRealSetValueAction(), () => new LrealIncrementValueAction(), () => new LrealDecrementValueAction(), () => new TextInputLrealSetValueAction()),
            };

        /// <summary>The numeric actions of the type, else of the fallback type; false when neither is numeric.</summary>
        private static bool TryGetNumericActions(ElementaryType type, ElementaryType fallback, out (Func<ISetValueAction> Set, Func<IIncrementValueAction> Increment, Func<IDecrementValueAction> Decrement, Func<IInputSetValueAction> Input) actions)
        {
            actions = default;
            return (type != null && m_NumericActions.TryGetValue(type.Type, out actions))
                || (fallback != null && m_NumericActions.TryGetValue(fallback.Type, out actions));
        }

        /// <summary>The action that sets a numeric variable to the value; null when the type (and the fallback) is not numeric.</summary>
        public static IOnEventVariableAction CreateNumericalSetValueActionOrDefault(ElementaryType type, double value, ElementaryType fallback = null)
        {
            if (!TryGetNumericActions(type, fallback, out var actions))
                return null;
            var action = actions.Set();
            action.Value = value;
            return action;
        }

        /// <summary>The action that adds the step to a numeric variable up to the maximum; null when not numeric.</summary>
        public static IOnEventVariableAction CreateIncrementNumericalValueActionOrDefault(ElementaryType type, double maxValue, double step, ElementaryType fallback = null)
        {
            if (!TryGetNumericActions(type, fallback, out var actions))
                return null;
            var action = actions.Increment();
            action.MaxValue = maxValue;
            action.Step = step;
            return action;
        }

        /// <summary>The action that takes the step from a numeric variable down to the minimum; null when not numeric.</summary>
        public static IOnEventVariableAction CreateDecrementNumericalValueActionOrDefault(ElementaryType type, double minValue, double step, ElementaryType fallback = null)
        {
            if (!TryGetNumericActions(type, fallback, out var actions))
                return null;
            var action = actions.Decrement();
            action.MinValue = minValue;
            action.Step = step;
            return action;
        }

        /// <summary>The text input of a numeric variable's value within the range; null when not numeric.</summary>
        public static IInputSetValueAction CreateAnalogInputActionOrDefault(ElementaryType type, double minValue, double maxValue, double step, ElementaryType fallback = null)
        {
            if (!TryGetNumericActions(type, fallback, out var actions))
                return null;
            var action = actions.Input();
            action.MinValue = minValue;
            action.MaxValue = maxValue;
            action.Step = step;
            return action;
        }

        /// <summary>
        /// (the date-time setter): the input action of a date, date-and-time, time-of-day or duration variable,
        /// 399's class of its type; false (no action) for another type.
        /// </summary>
        protected static bool TryCreateDateOrTimeInputAction(ElementaryType type, out IOnEventVariableAction action)
        {
            switch (type?.Type)
            {
                case ElementaryType.Kind.Date: action = new InputDateSetValueAction(); break;
                case ElementaryType.Kind.Ldate: action = new InputLdateSetValueAction(); break;
                case ElementaryType.Kind.Dt: action = new InputDtSetValueAction(); break;
                case ElementaryType.Kind.Ldt: action = new InputLdtSetValueAction(); break;
                case ElementaryType.Kind.Tod: action = new InputTodSetValueAction(); break;
                case ElementaryType.Kind.Ltod: action = new InputLtodSetValueAction(); break;
                case ElementaryType.Kind.Time: action = new InputTimeSetValueAction(); break;
                case ElementaryType.Kind.Ltime: action = new InputLtimeSetValueAction(); break;
                default: action = null; break;
            }
            return action != null;
        }

        private static readonly Dictionary<ElementaryType.Kind, Func<double, double, double, ValueSliderBase>> m_ValueSliders =
            new Dictionary<ElementaryType.Kind, Func<double, double, double, ValueSliderBase>>
            {
                [ElementaryType.Kind.SINT] = (min, max, step) => Slider(new SintValueSlider(), min, max, step),
                [ElementaryType.Kind.INT] = (min, max, step) => Slider(new IntValueSlider(), min, max, step),
                [ElementaryType.Kind.DINT] = (min, max, step) => Slider(new DintValueSlider(), min, max, step),
                [ElementaryType.Kind.LINT] = (min, max, step) => Slider(new LintValueSlider(), min, max, step),
                [ElementaryType.Kind.USINT] = (min, max, step) => Slider(new UsintValueSlider(), min, max, step),
                [ElementaryType.Kind.UINT] = (min, max, step) => Slider(new UintValueSlider(), min, max, step),
                [ElementaryType.Kind.UDINT] = (min, max, step) => Slider(new UdintValueSlider(), min, max, step),
                [ElementaryType.Kind.ULINT] = (min, max, step) => Slider(new UlintValueSlider(), min, max, step),
                [ElementaryType.Kind.REAL] = (min, max, step) => Slider(new RealValueSlider(), min, max, step),
                [ElementaryType.Kind.LREAL] = (min, max, step) => Slider(new LrealValueSlider(), min, max, step),
            };

        /// <summary>
        /// (the slider gadget): 399's value slider of the numeric type, else of the fallback type, over the range
        /// and step given in that type; null when neither is numeric.
        /// </summary>
        protected static ValueSliderBase CreateValueSliderOrDefault(ElementaryType type, double minValue, double maxValue, double step, ElementaryType fallback = null)
        {
            if ((type != null && m_ValueSliders.TryGetValue(type.Type, out var create)) || (fallback != null && m_ValueSliders.TryGetValue(fallback.Type, out create)))
                return create(minValue, maxValue, step);
            return null;
        }

        private static ValueSliderBase Slider<T>(ValueSliderBase<T> slider, double minValue, double maxValue, double step)
        {
            slider.Min = (T)Convert.ChangeType(minValue, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            slider.Max = (T)Convert.ChangeType(maxValue, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            slider.Step = (T)Convert.ChangeType(step, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            return slider;
        }

        /// <summary>The action that sets the bits of the AND mask and keeps those of the NOP mask, of a variable of the type.</summary>
        public static IOnEventVariableAction CreateSetMaskAction(ulong andMask, ulong nopMask, ElementaryType variableType) =>
            new SetMaskAction { AndMask = andMask, NopMask = nopMask, VariableType = variableType == null ? null : ElementaryType.GetTypename(variableType.Type).ToString() };

        /// <summary>The elementary type of a variable's type section, null when it has none.</summary>
        protected static ElementaryType GetElementaryTypeForTypeSection(DataTypeSection typeSection) =>
            typeSection != null && typeSection.TryGetElementaryTypeKind(out ElementaryType.Kind kind) ? ElementaryType.GetType(kind) : null;

        /// <summary>A value narrowed to the range a float holds (the TPG actions keep their limits as floats).</summary>
        protected static float TrimToFloat(double value) => (float)Math.Max(float.MinValue, Math.Min(float.MaxValue, value));
    }

    /// <summary>The brush of a colour, as the parts draw it.</summary>
    public static class ColorBrushExtensions
    {
        public static SolidColorBrush GetBrush(this Color color) => LiveGadgetBaseView.GetBrush(color);
    }
}
