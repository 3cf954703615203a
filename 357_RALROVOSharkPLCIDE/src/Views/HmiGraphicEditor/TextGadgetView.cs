/*
 * Builds and maintains the view for an HMI text gadget as a small tree: an outer layout panel
 * holds a border rectangle and an inner panel, and the inner panel holds a background rectangle
 * and a text block. InitializeView creates every part from the gadget's current properties,
 * positions the outer panel once its children are in place, and then prunes parts that would not
 * show. OnWrappedItemPropertyChanged refreshes only the parts that depend on the changed property.
 * Both Update methods keep the view's Children list and the wrapped WPF Panel's children in step,
 * and they insert rectangles at index 0 so these stay beneath the text.
 */
using System.Windows;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Gettext;
    using Definitions;
    using Definitions.HmiGraphicEditor;
    using HmiData;
    using HorizontalAlignment = System.Windows.HorizontalAlignment;
    using VerticalAlignment = System.Windows.VerticalAlignment;


    public class TextGadgetView : GadgetBaseView
    {
        #region Constructors

        /// <summary>
        /// Creates a new backing GadgetBase labelled "text" and delegates to the two-argument
        /// constructor, so the parts are built in one place.
        /// </summary>
        public TextGadgetView(object parent)
            : this(new GadgetBase("text"), parent)
        {
        }

        public TextGadgetView(GadgetBase gadgetBase, object parent)
            : base(gadgetBase, parent)
        {
            // The part fields are null until InitializeView runs, and GetHmiData and
            // OnWrappedItemPropertyChanged dereference them.
            InitializeView();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The value is kept on the wrapped item through GadgetProperties.TextProperty, not in a
        /// field of this view.
        /// </summary>
        public string Text
        {
            get { return GadgetProperties.TextProperty.Get(WrappedItem); }
            set { GadgetProperties.TextProperty.Set(WrappedItem, value); }
        }

        #endregion


        /// <summary>
        /// Returns the outer panel's wrapped element, which is the root of the composed tree, so
        /// border, background and text go out together.
        /// </summary>
        public override HmiElement GetHmiData()
        {
            return m_Part_OuterLayoutPanel.WrappedItem;
        }

        #region Initialization

        /// <summary>
        /// Drawing order follows child order: earlier children of a panel lie beneath later ones.
        /// This is why the rectangles are inserted at index 0 and the text block is appended.
        /// </summary>
        RectangleView m_Part_BorderRectangle;
        RectangleView m_Part_BackgroundRectangle;
        LayoutPanelView m_Part_OuterLayoutPanel;
        LayoutPanelView m_Part_InnerLayoutPanel;
        TextBlockView m_Part_TextBlock;


        protected override void InitializeView()
        {
            base.InitializeView();

            // The border rectangle fills the whole gadget with BorderColor. The visible border is
            // the ring of it left around the smaller, centred inner panel.
            m_Part_BorderRectangle = new RectangleView(new Rectangle());
            m_Part_BorderRectangle.Fill = GetBrush(BorderColor);
            m_Part_BorderRectangle.Width = Width;
            m_Part_BorderRectangle.Height = Height;
            m_Part_BorderRectangle.CornerRadius = CappedCornerRadius;

            m_Part_BackgroundRectangle = new RectangleView(new Rectangle());
            m_Part_BackgroundRectangle.Fill = GetBrush(Background);
            m_Part_BackgroundRectangle.HorizontalAlignment = HorizontalAlignment.Stretch;
            m_Part_BackgroundRectangle.VerticalAlignment = VerticalAlignment.Stretch;
            // The background corner is the border corner less the thickness, so the two curves
            // stay concentric. Max clamps it at 0: a radius of 4 with a thickness of 6 gives 0,
            // not -2.
            m_Part_BackgroundRectangle.CornerRadius = System.Math.Max(CappedCornerRadius - CappedBorderThickness, 0);

            m_Part_TextBlock = new TextBlockView(new TextBlock());
            m_Part_TextBlock.FontSize = FontSize;
            m_Part_TextBlock.FontFamily = HmiGraphicTemplateManager.Current.GetFontFamily(FontFamily);
            m_Part_TextBlock.FontWeight = BoldText ? FontWeights.Bold : FontWeights.Normal;
            m_Part_TextBlock.FontStyle = ItalicText ? FontStyles.Italic : FontStyles.Normal;
            m_Part_TextBlock.Color = GetBrush(Foreground);
            m_Part_TextBlock.HorizontalAlignment = HorizontalAlignment;
            m_Part_TextBlock.VerticalAlignment = VerticalAlignment;
            // Only a null Text gets the translated placeholder. An empty string is kept, and
            // UpdateTextBlockVisibility then hides the block.
            m_Part_TextBlock.Text = Text ?? GT._("no text");

            m_Part_InnerLayoutPanel = new LayoutPanelView(new LayoutPanel());
            // The inner panel takes the content size and is centred, so the margin between it and
            // the outer panel shows the border rectangle.
            m_Part_InnerLayoutPanel.Width = ContentWidth;
            m_Part_InnerLayoutPanel.Height = ContentHeight;
            m_Part_InnerLayoutPanel.HorizontalAlignment = HorizontalAlignment.Center;
            m_Part_InnerLayoutPanel.VerticalAlignment = VerticalAlignment.Center;
            m_Part_InnerLayoutPanel.AddChild(m_Part_BackgroundRectangle);
            m_Part_InnerLayoutPanel.AddChild(m_Part_TextBlock);

            m_Part_OuterLayoutPanel = new LayoutPanelView(new LayoutPanel());
            m_Part_OuterLayoutPanel.Width = Width;
            m_Part_OuterLayoutPanel.Height = Height;
            m_Part_OuterLayoutPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
            m_Part_OuterLayoutPanel.AddChild(m_Part_BorderRectangle);
            m_Part_OuterLayoutPanel.AddChild(m_Part_InnerLayoutPanel);

            // do this after adding the inner layout panel and the border rectangle
            // because the positioning depends on its size
            m_Part_OuterLayoutPanel.Top = Top;
            m_Part_OuterLayoutPanel.Left = Left;

            m_Part_OuterLayoutPanel.GadgetName = "text";
            m_Part_OuterLayoutPanel.MetadataName = Name;
            m_Part_OuterLayoutPanel.MetadataTooltip = Tooltip;

            // Text visibility is computed first. It compares against the background rectangle's
            // Fill, which is set even if that rectangle is removed next.
            UpdateTextBlockVisibility();
            UpdateVisibilityOfBackgroundRectangles();
            // View is assigned last, so the tree it exposes is already pruned.
            View = m_Part_OuterLayoutPanel;
        }

        /// <summary>
        /// Removes the background when its fill looks the same as the border's, because the border
        /// rectangle beneath already shows that colour. Otherwise it restores the background at
        /// index 0 in both child lists, only if it is missing, so no duplicate is added.
        /// </summary>
        void UpdateVisibilityOfBackgroundRectangles()
        {
            // backgrounds with the same color can be removed
            // because the border also acts as a background
            bool isBorderDisplaced = false;

            if (m_Part_BorderRectangle.Fill.LooksSame(m_Part_BackgroundRectangle.Fill))
            {
                m_Part_InnerLayoutPanel.RemoveChild(m_Part_BackgroundRectangle);
                isBorderDisplaced = true;
            }
            else
            {
                if (!m_Part_InnerLayoutPanel.Children.Contains(m_Part_BackgroundRectangle))
                {
                    ((Panel)m_Part_InnerLayoutPanel.WrappedItem).Children.Insert(0, m_Part_BackgroundRectangle.WrappedItem);
                    m_Part_InnerLayoutPanel.Children.Insert(0, m_Part_BackgroundRectangle);
                }
            }

            // The border stays only if its fill is visible and it either draws a real border or
            // stands in for the removed background. For example, a thickness of 0 with a different
            // background colour removes it.
            if (m_Part_BorderRectangle.Fill.IsVisible() && (isBorderDisplaced || BorderThickness > 0))
            {
                if (!m_Part_OuterLayoutPanel.Children.Contains(m_Part_BorderRectangle))
                {
                    ((Panel)m_Part_OuterLayoutPanel.WrappedItem).Children.Insert(0, m_Part_BorderRectangle.WrappedItem);
                    m_Part_OuterLayoutPanel.Children.Insert(0, m_Part_BorderRectangle);
                }
            }
            else
            {
                m_Part_OuterLayoutPanel.RemoveChild(m_Part_BorderRectangle);
            }
        }


        /// <summary>
        /// The text block is shown only when the text is non-empty, its colour is visible and that
        /// colour differs from the background fill. When restored, it is appended last so it draws
        /// over the background.
        /// </summary>
        void UpdateTextBlockVisibility()
        {
            if (!string.IsNullOrEmpty(m_Part_TextBlock.Text) && m_Part_TextBlock.Color.IsVisible() && !m_Part_TextBlock.Color.LooksSame(m_Part_BackgroundRectangle.Fill))
            {
                if (!m_Part_InnerLayoutPanel.Children.Contains(m_Part_TextBlock))
                {
                    ((Panel)m_Part_InnerLayoutPanel.WrappedItem).Children.Add(m_Part_TextBlock.WrappedItem);
                    m_Part_InnerLayoutPanel.Children.Add(m_Part_TextBlock);
                }
            }
            else
            {
                m_Part_InnerLayoutPanel.RemoveChild(m_Part_TextBlock);
            }
        }


        #endregion

        /// <summary>
        /// Each check is a separate if on one property name, and each refreshes only the parts
        /// built from that property, mirroring the matching lines of InitializeView.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            if (propertyName.Equals(ItemProperties.NameProperty.Name))
            {
                m_Part_OuterLayoutPanel.MetadataName = Name;
            }

            if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
            {
                m_Part_OuterLayoutPanel.MetadataTooltip = Tooltip;
            }

            if (propertyName.Equals(GadgetProperties.BackgroundProperty.Name))
            {
                m_Part_BackgroundRectangle.Fill = GetBrush(Background);
                UpdateVisibilityOfBackgroundRectangles();
                // A background change can also hide or reveal the text, because text visibility
                // compares against the background fill.
                UpdateTextBlockVisibility();
            }

            if (propertyName.Equals(GadgetProperties.BorderColorProperty.Name))
            {
                m_Part_BorderRectangle.Fill = GetBrush(BorderColor);
                // Text visibility is not rechecked here, since it compares the text colour with
                // the background and not with the border.
                UpdateVisibilityOfBackgroundRectangles();
            }

            if (propertyName.Equals(GadgetProperties.BorderThicknessProperty.Name))
            {
                // The thickness feeds both the background corner and the inner size, so both are
                // refreshed before the border-visibility test that reads BorderThickness.
                m_Part_BackgroundRectangle.CornerRadius = System.Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
                m_Part_InnerLayoutPanel.Width = ContentWidth;
                m_Part_InnerLayoutPanel.Height = ContentHeight;
                UpdateVisibilityOfBackgroundRectangles();
            }

            if (propertyName.Equals(GadgetProperties.CornerRadiusProperty.Name))
            {
                m_Part_BorderRectangle.CornerRadius = CappedCornerRadius;
                m_Part_BackgroundRectangle.CornerRadius = System.Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
            }

            if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
            {
                // The chained assignment gives the border rectangle and the outer panel the same
                // width. The content size and both radii are recomputed with it, as they are set
                // from the size-derived values.
                m_Part_BorderRectangle.Width = m_Part_OuterLayoutPanel.Width = Width;
                m_Part_InnerLayoutPanel.Width = ContentWidth;
                m_Part_InnerLayoutPanel.Height = ContentHeight;
                m_Part_BorderRectangle.CornerRadius = CappedCornerRadius;
                m_Part_BackgroundRectangle.CornerRadius = System.Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
            }

            if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
            {
                // Same as the width branch, for height.
                m_Part_BorderRectangle.Height = m_Part_OuterLayoutPanel.Height = Height;
                m_Part_InnerLayoutPanel.Width = ContentWidth;
                m_Part_InnerLayoutPanel.Height = ContentHeight;
                m_Part_BorderRectangle.CornerRadius = CappedCornerRadius;
                m_Part_BackgroundRectangle.CornerRadius = System.Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
            }

            if (propertyName.Equals(GadgetProperties.TopProperty.Name))
            {
                // Only the outer panel moves; its children are positioned inside it.
                m_Part_OuterLayoutPanel.Top = Top;
            }

            if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
            {
                m_Part_OuterLayoutPanel.Left = Left;
            }

            if (propertyName.Equals(GadgetProperties.FontSizeProperty.Name))
            {
                m_Part_TextBlock.FontSize = FontSize;
            }

            if (propertyName.Equals(GadgetProperties.FontFamilyProperty.Name))
            {
                m_Part_TextBlock.FontFamily = HmiGraphicTemplateManager.Current.GetFontFamily(FontFamily);
            }

            if (propertyName.Equals(GadgetProperties.BoldTextProperty.Name))
            {
                m_Part_TextBlock.FontWeight = BoldText ? FontWeights.Bold : FontWeights.Normal;
            }

            if (propertyName.Equals(GadgetProperties.ItalicTextProperty.Name))
            {
                m_Part_TextBlock.FontStyle = ItalicText ? FontStyles.Italic : FontStyles.Normal;
            }

            if (propertyName.Equals(GadgetProperties.ForegroundProperty.Name))
            {
                m_Part_TextBlock.Color = GetBrush(Foreground);
                UpdateTextBlockVisibility();
            }

            if (propertyName.Equals(GadgetProperties.TextProperty.Name))
            {
                // Unlike initialization, a null Text gets no placeholder here. The visibility
                // update then removes the block for null or empty text.
                m_Part_TextBlock.Text = Text;
                UpdateTextBlockVisibility();
            }

            if (propertyName.Equals(GadgetProperties.VerticalAlignmentProperty.Name))
            {
                // Alignment applies to the text block only; the panels keep the fixed alignments
                // set at initialization.
                m_Part_TextBlock.VerticalAlignment = VerticalAlignment;
            }

            if (propertyName.Equals(GadgetProperties.HorizontalAlignmentProperty.Name))
            {
                m_Part_TextBlock.HorizontalAlignment = HorizontalAlignment;
            }
        }
    }
}
