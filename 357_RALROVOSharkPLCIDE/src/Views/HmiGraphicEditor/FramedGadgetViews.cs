using System;
using System.Windows;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using HmiElement = RALROVO.SharkPLC.IDE.HmiData.HmiElement;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// Written from its callers (the gadget definitions name these view types and the view factory
    /// makes them through their (gadget, parent) constructor): the editor view of a gadget drawn
    /// as its frame, as the live views draw it (the border colour, then the background inside the
    /// border) with one line of text; the parts are rebuilt when a property changes. The gadget
    /// name is the one the export gives the element.
    /// </summary>
    public abstract class FramedGadgetViewBase : GadgetBaseView
    {
        private readonly string m_GadgetName;
        private LayoutPanelView m_Root;

        protected FramedGadgetViewBase(GadgetBase gadget, object parent, string gadgetName)
            : base(gadget, parent)
        {
            m_GadgetName = gadgetName;
            InitializeView();
        }

        /// <summary>The text the gadget shows in the editor.</summary>
        protected abstract string ContentText { get; }

        public override HmiElement GetHmiData() => m_Root.WrappedItem;

        protected override void InitializeView()
        {
            base.InitializeView();
            var innerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
            m_Root = new LayoutPanelView(new HmiData.LayoutPanel())
            {
                Left = Left, Top = Top, Width = Width, Height = Height,
                GadgetName = m_GadgetName, MetadataName = Name, MetadataTooltip = Tooltip,
            };
            m_Root.AddChildren(
                new RectangleView(new HmiData.Rectangle()) { Width = Width, Height = Height, Fill = GetBrush(BorderColor), CornerRadius = CappedCornerRadius },
                new RectangleView(new HmiData.Rectangle())
                {
                    Width = ContentWidth, Height = ContentHeight, Fill = GetBrush(Background), CornerRadius = innerRadius,
                    HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
                },
                new TextBlockView(new HmiData.TextBlock())
                {
                    Width = ContentWidth, Height = ContentHeight, FontSize = FontSize,
                    FontFamily = HmiGraphicTemplateManager.Current.GetFontFamily(FontFamily),
                    FontWeight = BoldText ? FontWeights.Bold : FontWeights.Normal,
                    FontStyle = ItalicText ? FontStyles.Italic : FontStyles.Normal,
                    Color = GetBrush(Foreground), HorizontalAlignment = HorizontalAlignment, VerticalAlignment = VerticalAlignment,
                    Text = ContentText,
                });
            View = m_Root;
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);
            InitializeView();
        }
    }

    /// <summary>The link gadget (a button opening a page or a URL): its text.</summary>
    public class LinkGadgetView : FramedGadgetViewBase
    {
        public LinkGadgetView(GadgetBase gadget, object parent) : base(gadget, parent, "button") { }

        protected override string ContentText => GadgetProperties.TextProperty.Get(WrappedItem);
    }

    /// <summary>The progress bar: its frame with the bar empty and its text.</summary>
    public class ProgressBarGadgetView : FramedGadgetViewBase
    {
        public ProgressBarGadgetView(GadgetBase gadget, object parent) : base(gadget, parent, "progressBar") { }

        protected override string ContentText => GadgetProperties.TextProperty.Get(WrappedItem);
    }

    /// <summary>The value indicator: its frame and its text.</summary>
    public class ValueIndicatorGadgetView : FramedGadgetViewBase
    {
        public ValueIndicatorGadgetView(GadgetBase gadget, object parent) : base(gadget, parent, "valueindicator") { }

        protected override string ContentText => GadgetProperties.TextProperty.Get(WrappedItem);
    }
}
