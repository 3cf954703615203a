/*
 * Builds the editor view of a vertical text indicator gadget: a layout panel holding one text
 * block whose content is shown one character per line through
 * VerticalTextGadgetView.ConvertTextToVertical. When first built, the text block shows a fixed
 * translated label instead of the stored Text; later Text changes replace it with the stored
 * value. OnWrappedItemPropertyChanged forwards each changed property to the panel or the text
 * block. Bold, italic, font size and width changes all go through UpdateFontSizeAndWidth, which
 * also sets the width to one or two grid units from the font size.
 */
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiEditor.MK;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

using System;
using System.Windows;
using System.Windows.Media;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
    public class VerticalTextIndicatorGadgetView : GadgetBaseView
    {
        /// <summary>
        /// Root of the visual tree once assigned to View; it carries position, size, gadget name,
        /// metadata name and tooltip.
        /// </summary>
        private LayoutPanelView m_Part_LayoutPanel;

        /// <summary>
        /// Only child of the panel; it shows the vertical text.
        /// </summary>
        private TextBlockView m_Part_TextBlock;

        public string Text
        {
            get { return GadgetProperties.TextProperty.Get(WrappedItem); }
            set { GadgetProperties.TextProperty.Set(WrappedItem, value); }
        }

        /// <summary>
        /// Creates a new GadgetBase with the type id "ew_VerticalTextIndicator", later shown as the
        /// panel's GadgetName.
        /// </summary>
        public VerticalTextIndicatorGadgetView(object parent)
            : this(new GadgetBase("ew_VerticalTextIndicator"), parent)
        {
        }

        public VerticalTextIndicatorGadgetView(GadgetBase gadgetBase, object parent)
           : base(gadgetBase, parent)
        {
            // Set before InitializeView, so the border flag is already on the wrapped item while
            // the parts are built.
            GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);

            InitializeView();
        }

        protected override void InitializeView()
        {
            base.InitializeView();

            // At build time the label comes from GT._ and not from the Text property; it is still
            // split one character per line, and the color comes from the color property through
            // GetBrush.
            m_Part_TextBlock = new TextBlockView(new TextBlock())
            {
                Text = VerticalTextGadgetView.ConvertTextToVertical(RALROVO.Core.Gettext.GT._("V Text I")),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment,
                FontFamily = FontFamiliesMK.GothamBook,
                Color = GadgetBaseView.GetBrush(EwMkGadgetProperties.ColorProperty.Get(WrappedItem))
            };


            // Width set here is a start value only; UpdateFontSizeAndWidth replaces it a few lines
            // below.
            m_Part_LayoutPanel = new LayoutPanelView(new LayoutPanel())
            {
                Top = Top,
                Left = Left,
                Width = Width,
                Height = Height,
                HorizontalAlignment = HorizontalAlignment.Center,
                GadgetName = WrappedItem.TypeId,
                MetadataName = Name,
                MetadataTooltip = Tooltip
            };

            m_Part_LayoutPanel.AddChild(m_Part_TextBlock);

            // Needs both parts to exist, since it writes to the text block and to the panel.
            UpdateFontSizeAndWidth();

            View = m_Part_LayoutPanel;

            GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, false);
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            // Nothing is forwarded until InitializeView has assigned View, so the part fields are
            // not touched while they may be null.
            if (View == null)
            {
                return;
            }

            // Only the first matching property name is handled; any other name leaves both parts
            // as they are.
            if (propertyName.Equals(RALROVO.SharkPLC.IDE.Definitions.ItemProperties.NameProperty.Name))
            {
                m_Part_LayoutPanel.MetadataName = Name;
            }

            else if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
            {
                m_Part_LayoutPanel.MetadataTooltip = Tooltip;
            }

            else if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
            {
                // The new width is not copied; it is recomputed from the font size, so it returns
                // to one or two grid units.
                UpdateFontSizeAndWidth();
            }

            else if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
            {
                m_Part_LayoutPanel.Height = Height;
            }

            else if (propertyName.Equals(GadgetProperties.TopProperty.Name))
            {
                m_Part_LayoutPanel.Top = Top;
            }

            else if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
            {
                m_Part_LayoutPanel.Left = Left;
            }

            else if (propertyName.Equals(GadgetProperties.TextProperty.Name))
            {
                // After any Text change, the stored Text replaces the translated label shown since
                // construction.
                m_Part_TextBlock.Text = VerticalTextGadgetView.ConvertTextToVertical(Text);
            }

            else if (propertyName.Equals(GadgetProperties.VerticalAlignmentProperty.Name))
            {
                m_Part_TextBlock.VerticalAlignment = VerticalAlignment;
            }

            else if (propertyName.Equals(EwMkGadgetProperties.ColorProperty.Name))
            {
                m_Part_TextBlock.Color = GadgetBaseView.GetBrush(EwMkGadgetProperties.ColorProperty.Get(WrappedItem));
            }

            else if (propertyName.Equals(EwMkGadgetProperties.FontSizeProperty.Name))
            {
                UpdateFontSizeAndWidth();
            }

            else if (propertyName.Equals(EwMkGadgetProperties.BoldTextProperty.Name))
            {
                UpdateFontSizeAndWidth();
            }

            else if (propertyName.Equals(EwMkGadgetProperties.ItalicTextProperty.Name))
            {
                UpdateFontSizeAndWidth();
            }
        }

        /// <summary>
        /// Applies bold or Book weight and italic or normal style, then picks the font size and
        /// gadget width from the font size setting and copies the width to the panel.
        /// </summary>
        private void UpdateFontSizeAndWidth()
        {
            bool bold = EwMkGadgetProperties.BoldTextProperty.Get(WrappedItem);

            m_Part_TextBlock.FontWeight = bold ? FontWeights.Bold : FontWeightsMK.Book;

            bool italic = EwMkGadgetProperties.ItalicTextProperty.Get(WrappedItem);

            m_Part_TextBlock.FontStyle = italic ? FontStyles.Italic : FontStyles.Normal;

            RALROVO.HmiData.EmbeddedWizard.MK.FontSize fontSize = EwMkGadgetProperties.FontSizeProperty.Get(WrappedItem);

            // Unlisted values fall to Body. With a grid size of 10, Caption gives font size 11 and
            // width 10, and Header gives 21 and width 20.
            switch (fontSize)
            {
                default:
                case RALROVO.HmiData.EmbeddedWizard.MK.FontSize.Body:
                {
                    m_Part_TextBlock.FontSize = 14;

                    Width = 1 * WrappedItem.GetGridSize();

                    break;
                }
                case RALROVO.HmiData.EmbeddedWizard.MK.FontSize.Header:
                {
                    m_Part_TextBlock.FontSize = 21;

                    Width = (2 * WrappedItem.GetGridSize());

                    break;
                }
                case RALROVO.HmiData.EmbeddedWizard.MK.FontSize.Title:
                {
                    m_Part_TextBlock.FontSize = 33;

                    Width = (2 * WrappedItem.GetGridSize());

                    break;
                }
                case RALROVO.HmiData.EmbeddedWizard.MK.FontSize.Caption:
                {
                    m_Part_TextBlock.FontSize = 11;

                    Width = 1 * WrappedItem.GetGridSize();

                    break;
                }
            }

            // Keeps the panel width equal to the width chosen in the switch.
            m_Part_LayoutPanel.Width = Width;
        }
    }
}
