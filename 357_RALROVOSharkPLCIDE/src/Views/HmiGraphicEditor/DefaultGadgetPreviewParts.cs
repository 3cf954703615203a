using System;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiData;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    // The parts of a style's gadget preview (GadgetStyleManager.ComposeDefaultGadgetPreview creates
    // one of each type its styleable properties name, in their order, each given the preview view), written
    // from those callers: border (100), background (200), background image (300), drawn in that order.

    /// <summary>
    /// One layer of a <see cref="DefaultGadgetPreviewView"/>: drawn into the preview's current panel
    /// (its root panel where no part set one) and redrawn when the previewed gadget changes.
    /// </summary>
    public abstract class DefaultGadgetPreviewPart : IDisposable
    {
        private IDisposable m_GadgetSubscription;

        protected DefaultGadgetPreviewPart(DefaultGadgetPreviewView previewView)
        {
            PreviewView = previewView;
            Panel = previewView.CurrentPanel ?? previewView.RootPanel;
            m_GadgetSubscription = previewView.WrappedItem.AddPropertyChangedHandler((gadget, property) => Update(), "");
        }

        protected DefaultGadgetPreviewView PreviewView { get; }

        /// <summary>The panel the part draws into.</summary>
        protected LayoutPanelView Panel { get; }

        /// <summary>Sets the part's drawing from the gadget's current values.</summary>
        protected abstract void Update();

        public virtual void Dispose()
        {
            m_GadgetSubscription?.Dispose();
            m_GadgetSubscription = null;
        }
    }

    /// <summary>The gadget's border: a rectangle of the border colour; the parts after it draw inside the border.</summary>
    public class BorderPreviewPart : DefaultGadgetPreviewPart
    {
        private readonly RectangleView m_Border = new RectangleView(new Rectangle());
        private readonly LayoutPanelView m_Inner = new LayoutPanelView(new LayoutPanel());

        public BorderPreviewPart(DefaultGadgetPreviewView previewView)
            : base(previewView)
        {
            Panel.AddChildren(m_Border, m_Inner);
            previewView.CurrentPanel = m_Inner;
            Update();
        }

        protected override void Update()
        {
            var view = PreviewView;
            m_Border.Width = view.Width;
            m_Border.Height = view.Height;
            m_Border.CornerRadius = view.CappedCornerRadius;
            m_Border.Fill = GadgetBaseView.GetBrush(view.BorderColor);
            m_Inner.Left = m_Inner.Top = view.CappedBorderThickness;
            m_Inner.Width = view.ContentWidth;
            m_Inner.Height = view.ContentHeight;
        }
    }

    /// <summary>The gadget's background: a rectangle of the background colour over the content area.</summary>
    public class BackgroundPreviewPart : DefaultGadgetPreviewPart
    {
        private readonly RectangleView m_Background = new RectangleView(new Rectangle());

        public BackgroundPreviewPart(DefaultGadgetPreviewView previewView)
            : base(previewView)
        {
            Panel.AddChild(m_Background);
            Update();
        }

        protected override void Update()
        {
            var view = PreviewView;
            var bordered = Panel != view.RootPanel;
            m_Background.Width = bordered ? view.ContentWidth : view.Width;
            m_Background.Height = bordered ? view.ContentHeight : view.Height;
            m_Background.CornerRadius = view.CappedCornerRadius;
            m_Background.Fill = GadgetBaseView.GetBrush(view.Background);
        }
    }

    /// <summary>The gadget's image (its image source resource) over the content area.</summary>
    public class BackgroundImagePreviewPart : DefaultGadgetPreviewPart
    {
        private readonly ImageView m_Image = new ImageView();

        public BackgroundImagePreviewPart(DefaultGadgetPreviewView previewView)
            : base(previewView)
        {
            Panel.AddChild(m_Image);
            Update();
        }

        protected override void Update()
        {
            var view = PreviewView;
            var resource = HmiResourcesManager.Current.GetImageResource(GadgetProperties.SourceProperty.Get(view.WrappedItem));
            m_Image.Source = resource?.Source;
            m_Image.SetImageSource(resource?.Image as System.Windows.Media.ImageSource);
            m_Image.Width = Panel != view.RootPanel ? view.ContentWidth : view.Width;
            m_Image.Height = Panel != view.RootPanel ? view.ContentHeight : view.Height;
        }
    }
}
