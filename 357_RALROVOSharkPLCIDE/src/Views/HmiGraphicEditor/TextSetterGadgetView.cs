/*
 * Provides an HMI editor gadget that shows either fixed text or a formatted variable value over an
 * optional image, inside a bordered panel, and lets the operator set that variable by pressing on
 * it. InitializeView builds a border rectangle, an inset background rectangle, an image and a text
 * block into one layout panel, which becomes the View. OnWrappedItemPropertyChanged then copies
 * each changed wrapped-item property onto the matching part. Whether the linked variable is a
 * string decides both the editor preview text and the C-style format string held by a
 * TextValueEvaluator. GetHmiData rebuilds the input action and sets the evaluator's variable
 * reference before it returns the panel's wrapped item, so export has to go through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Resources;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// Reports its value variable through ILinkedVariables and its image source through
    /// IRelatedFiles, alongside the visual parts it keeps in sync.
    /// </summary>
    public class TextSetterGadgetView : GadgetBaseView, ILinkedVariables, IRelatedFiles
    {
        #region Parts

        RectangleView m_Part_BorderRectangle = default;
        RectangleView m_Part_BackgroundRectangle = default;
        ImageView m_Part_Image = default;
        TextBlockView m_Part_TextBlock = default;
        LayoutPanelView m_Part_LayoutPanel = default;
        /// <summary>
        /// Null when no variable is set; rebuilt whenever the Variable property changes. Its Uri
        /// feeds both the input action and the evaluator in GetHmiData, and HasStringVariable reads
        /// its type section first.
        /// </summary>
        LinkedVariable m_ValueVariable = default;
        /// <summary>
        /// Created once and kept for the life of the view; it sits in the text block's evaluator
        /// list only while ValueVisible is true.
        /// </summary>
        TextValueEvaluator m_Part_TextValueEvaluator = default;
        /// <summary>
        /// Stays null until the first GetHmiData call; after that it is replaced on each call
        /// rather than edited.
        /// </summary>
        IInputSetValueAction m_Part_InputValueAction = default;

        #endregion

        #region Properties

        /// <summary>
        /// Lower bound for the analog input action; null falls back to 0 in UpdateTextInputAction,
        /// and MaxValue and StepValue fall back to 100 and 1 the same way.
        /// </summary>
        public double? MinValue
        {
            get { return GadgetProperties.MinValueProperty.Get(WrappedItem); }
            set { GadgetProperties.MinValueProperty.Set(WrappedItem, value); }
        }

        public double? MaxValue
        {
            get { return GadgetProperties.MaxValueProperty.Get(WrappedItem); }
            set { GadgetProperties.MaxValueProperty.Set(WrappedItem, value); }
        }

        public double? StepValue
        {
            get { return GadgetProperties.StepValueProperty.Get(WrappedItem); }
            set { GadgetProperties.StepValueProperty.Set(WrappedItem, value); }
        }

        /// <summary>
        /// Shown alone when ValueVisible is false; otherwise combined with the formatted value, the
        /// unit and optional spacing.
        /// </summary>
        public string Text
        {
            get { return GadgetProperties.TextProperty.Get(WrappedItem); }
            set { GadgetProperties.TextProperty.Set(WrappedItem, value); }
        }

        /// <summary>
        /// Resolved through HmiResourcesManager into ImageResource, and reported as the single
        /// related file.
        /// </summary>
        public ItemReference Source
        {
            get { return GadgetProperties.SourceProperty.Get(WrappedItem); }
            set { GadgetProperties.SourceProperty.Set(WrappedItem, value); }
        }

        public bool AutomatedSpaces
        {
            get { return GadgetProperties.AutomatedSpacesProperty.Get(WrappedItem); }
            set { GadgetProperties.AutomatedSpacesProperty.Set(WrappedItem, value); }
        }

        /// <summary>
        /// Handle for the handler on the current image resource; it is disposed when the resource
        /// is replaced and when the view is disposed, so an old resource no longer writes to
        /// m_Part_Image.
        /// </summary>
        IDisposable m_ImageResourceSubscription;
        HmiImageResource m_ImageResource;
        public HmiImageResource ImageResource
        {
            get { return m_ImageResource; }
            // The old subscription is dropped before the new value is stored, so at most one
            // resource handler is active. m_Part_Image must already exist, because both branches
            // write its Source.
            set
            {
                if (m_ImageResourceSubscription != null)
                {
                    m_ImageResourceSubscription.Dispose();
                    m_ImageResourceSubscription = null;
                }

                DoPropertyChange(ref m_ImageResource, "ImageResource", value);

                if (m_ImageResource != null)
                {
                    // Re-reads Source and resizes the image whenever the resource's Image property
                    // changes, so an edited image updates without the gadget being touched.
                    m_ImageResourceSubscription = m_ImageResource.AddPropertyChangedHandler(
                        obj =>
                        {
                            m_Part_Image.Source = m_ImageResource.Source;
                            UpdateImageSize(m_Part_Image, ContentWidth, ContentHeight, ImageResource, Stretch, ImageRotation.Degrees0);
                        },
                        nameof(HmiImageResource.Image));

                    m_Part_Image.Source = m_ImageResource.Source;
                }
                else
                {
                    // With no resource the image part is cleared rather than left showing the
                    // previous picture.
                    m_Part_Image.Source = null;
                }
            }
        }

        public bool ValueVisible
        {
            get { return GadgetProperties.ValueVisibleProperty.Get(WrappedItem); }
            set { GadgetProperties.ValueVisibleProperty.Set(WrappedItem, value); }
        }

        #endregion

        #region Constructor

        public TextSetterGadgetView(object parent)
            : this(new GadgetBase("textSetter"), parent)
        {

        }

        public TextSetterGadgetView(GadgetBase gadgetBase, object parent)
            : base(gadgetBase, parent)
        {
            InitializeView();
        }

        #endregion

        #region Initializer

        protected override void InitializeView()
        {
            base.InitializeView();

            m_Part_BorderRectangle = new RectangleView(new Rectangle());
            m_Part_BorderRectangle.Fill = GetBrush(BorderColor);
            m_Part_BorderRectangle.Width = Width;
            m_Part_BorderRectangle.Height = Height;
            m_Part_BorderRectangle.CornerRadius = CappedCornerRadius;

            m_Part_BackgroundRectangle = new RectangleView(new Rectangle());
            m_Part_BackgroundRectangle.Fill = GetBrush(Background);
            m_Part_BackgroundRectangle.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            m_Part_BackgroundRectangle.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            m_Part_BackgroundRectangle.Width = ContentWidth;
            m_Part_BackgroundRectangle.Height = ContentHeight;
            // Inner radius is the outer radius minus the border thickness, floored at 0: radius 10
            // with border 4 gives 6, and radius 3 with border 5 gives 0 instead of a negative
            // value.
            m_Part_BackgroundRectangle.CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0);

            // Must be built before ImageResource is assigned below, because the ImageResource
            // setter writes m_Part_Image.Source.
            m_Part_Image = new ImageView(new Image());
            m_Part_Image.ImageStretch = Stretch.IsStretch();
            m_Part_Image.HorizontalAlignment = ImageHorizontalAlignment;
            m_Part_Image.VerticalAlignment = ImageVerticalAlignment;
            m_Part_Image.ShowAlternateText = false;

            ImageResource = HmiResourcesManager.Current.GetImageResource(Source);
            // Only a null resource is sized here; a non-null one is left to the ImageResource
            // change handling in OnPropertyChanged.
            if (ImageResource == null)
            {
                UpdateImageSize(m_Part_Image, ContentWidth, ContentHeight, ImageResource, Stretch, ImageRotation.Degrees0);
            }

            m_Part_TextBlock = new TextBlockView(new TextBlock());
            m_Part_TextBlock.FontSize = FontSize;
            m_Part_TextBlock.FontFamily = HmiGraphicTemplateManager.Current.GetFontFamily(FontFamily);
            m_Part_TextBlock.FontWeight = BoldText ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
            m_Part_TextBlock.FontStyle = ItalicText ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal;
            m_Part_TextBlock.Color = GetBrush(Foreground);
            m_Part_TextBlock.HorizontalAlignment = HorizontalAlignment;
            m_Part_TextBlock.VerticalAlignment = VerticalAlignment;
            // Editor preview text, with sample placeholders rather than a live value.
            m_Part_TextBlock.Text = ValuePreview;

            // Built even when ValueVisible is false, so toggling the value later only adds or
            // removes it from the list.
            m_Part_TextValueEvaluator = new TextValueEvaluator() { StringFormat = this.StringFormat };

            if (ValueVisible)
            {
                m_Part_TextBlock.WrappedItem.Evaluators.Add(m_Part_TextValueEvaluator);
            }

            m_Part_LayoutPanel = new LayoutPanelView(new LayoutPanel());
            m_Part_LayoutPanel.Width = Width;
            m_Part_LayoutPanel.Height = Height;
            m_Part_LayoutPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            m_Part_LayoutPanel.AddChild(m_Part_BorderRectangle);
            m_Part_LayoutPanel.AddChild(m_Part_BackgroundRectangle);
            m_Part_LayoutPanel.AddChild(m_Part_Image);

            // The text block always joins the panel. Toggling ValueVisible later changes only the
            // evaluator and the text; it does not add or remove this child.
            m_Part_LayoutPanel.AddChild(m_Part_TextBlock);

            m_Part_LayoutPanel.Top = Top;
            m_Part_LayoutPanel.Left = Left;
            m_Part_LayoutPanel.GadgetName = "textSetter";
            m_Part_LayoutPanel.MetadataName = Name;
            m_Part_LayoutPanel.MetadataTooltip = Tooltip;

            // The link is built with true here, whereas the Variable change handler builds it with
            // false.
            var variable = GadgetProperties.VariableProperty.Get(WrappedItem);
            if (variable != null)
            {
                m_ValueVariable = new LinkedVariable(GadgetProperties.VariableProperty, variable, true);
            }
            else
            {
                m_ValueVariable = null;
            }

            // Assigned last, once every part is in the panel.
            View = m_Part_LayoutPanel;
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Each check is a separate if, so one name runs every block it matches. propertyName must
        /// not be null, since Equals is called on it.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            //Name updated
            if (propertyName.Equals(ItemProperties.NameProperty.Name))
            {
                m_Part_LayoutPanel.MetadataName = Name;
            }

            //Tool tip updated
            if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
            {
                m_Part_LayoutPanel.MetadataTooltip = Tooltip;
            }

            //Background updated
            if (propertyName.Equals(GadgetProperties.BackgroundProperty.Name))
            {
                m_Part_BackgroundRectangle.Fill = GetBrush(Background);
            }

            //Border Color updated
            if (propertyName.Equals(GadgetProperties.BorderColorProperty.Name))
            {
                m_Part_BorderRectangle.Fill = GetBrush(BorderColor);
            }

            //Border Thickness updated
            if (propertyName.Equals(GadgetProperties.BorderThicknessProperty.Name))
            {
                // A thicker border shrinks the content area, so the background size, its inner
                // radius and the image size are all recomputed from ContentWidth and
                // ContentHeight.
                m_Part_BackgroundRectangle.CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
                m_Part_BackgroundRectangle.Width = ContentWidth;
                m_Part_BackgroundRectangle.Height = ContentHeight;
                UpdateImageSize(m_Part_Image, ContentWidth, ContentHeight, ImageResource, Stretch, ImageRotation.Degrees0);
            }

            //Corner Radius Updated
            if (propertyName.Equals(GadgetProperties.CornerRadiusProperty.Name))
            {
                m_Part_BorderRectangle.CornerRadius = CappedCornerRadius;
                m_Part_BackgroundRectangle.CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
            }

            //Width Updated
            if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
            {
                // The border and the panel take the full Width, while the background and the image
                // follow the content size; both corner radii are then refreshed.
                m_Part_BorderRectangle.Width = m_Part_LayoutPanel.Width = Width;
                m_Part_BackgroundRectangle.Width = ContentWidth;
                m_Part_BackgroundRectangle.Height = ContentHeight;
                UpdateImageSize(m_Part_Image, ContentWidth, ContentHeight, ImageResource, Stretch, ImageRotation.Degrees0);
                m_Part_BorderRectangle.CornerRadius = CappedCornerRadius;
                m_Part_BackgroundRectangle.CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
            }

            //Height Updated
            if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
            {
                // Same as the width case, applied to Height.
                m_Part_BorderRectangle.Height = m_Part_LayoutPanel.Height = Height;
                m_Part_BackgroundRectangle.Width = ContentWidth;
                m_Part_BackgroundRectangle.Height = ContentHeight;
                UpdateImageSize(m_Part_Image, ContentWidth, ContentHeight, ImageResource, Stretch, ImageRotation.Degrees0);
                m_Part_BorderRectangle.CornerRadius = CappedCornerRadius;
                m_Part_BackgroundRectangle.CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
            }

            //Top Updated
            if (propertyName.Equals(GadgetProperties.TopProperty.Name))
            {
                m_Part_LayoutPanel.Top = Top;
            }

            //Left Updated
            if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
            {
                m_Part_LayoutPanel.Left = Left;
            }

            //Font Size Updated
            if (propertyName.Equals(GadgetProperties.FontSizeProperty.Name))
            {
                m_Part_TextBlock.FontSize = FontSize;
            }

            //Font Family Updated
            if (propertyName.Equals(GadgetProperties.FontFamilyProperty.Name))
            {
                m_Part_TextBlock.FontFamily = HmiGraphicTemplateManager.Current.GetFontFamily(FontFamily);
            }

            //Bold Text Updated
            if (propertyName.Equals(GadgetProperties.BoldTextProperty.Name))
            {
                m_Part_TextBlock.FontWeight = BoldText ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
            }

            //Italic Text Updated
            if (propertyName.Equals(GadgetProperties.ItalicTextProperty.Name))
            {
                m_Part_TextBlock.FontStyle = ItalicText ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal;
            }

            //Foreground Updated
            if (propertyName.Equals(GadgetProperties.ForegroundProperty.Name))
            {
                m_Part_TextBlock.Color = GetBrush(Foreground);
            }

            //Text Value Updated
            if (propertyName.Equals(GadgetProperties.FormatProperty.Name)
                || propertyName.Equals(GadgetProperties.UnitProperty.Name)
                || propertyName.Equals(GadgetProperties.TextProperty.Name)
                || propertyName.Equals(GadgetProperties.AutomatedSpacesProperty.Name))
            {
                // These properties feed both the editor preview and the runtime format, so both
                // are rebuilt together.
                m_Part_TextBlock.Text = ValuePreview;
                m_Part_TextValueEvaluator.StringFormat = StringFormat;
            }

            //Variable Updated
            if (propertyName.Equals(GadgetProperties.VariableProperty.Name))
            {
                // A new variable can change whether the value is a string, which changes the
                // placeholder in ValuePreview and the %s versus numeric format in StringFormat, so
                // both are refreshed after the link is rebuilt.
                var variable = GadgetProperties.VariableProperty.Get(WrappedItem);
                if (variable != null)
                {
                    m_ValueVariable = new LinkedVariable(GadgetProperties.VariableProperty, variable, false);
                }
                else
                {
                    m_ValueVariable = null;
                }

                m_Part_TextBlock.Text = ValuePreview;
                m_Part_TextValueEvaluator.StringFormat = StringFormat;

            }

            //Stretch Updated
            if (propertyName.Equals(GadgetProperties.StretchProperty.Name))
            {
                m_Part_Image.ImageStretch = Stretch.IsStretch();
                UpdateImageSize(m_Part_Image, ContentWidth, ContentHeight, ImageResource, Stretch, ImageRotation.Degrees0);
            }

            //Text Vertical Alignment Updated
            if (propertyName.Equals(GadgetProperties.VerticalAlignmentProperty.Name))
            {
                m_Part_TextBlock.VerticalAlignment = VerticalAlignment;
            }

            //Text Horizontal Alignment Updated
            if (propertyName.Equals(GadgetProperties.HorizontalAlignmentProperty.Name))
            {
                m_Part_TextBlock.HorizontalAlignment = HorizontalAlignment;
            }

            //Image Vertical Alignment Updated
            if (propertyName.Equals(GadgetProperties.ImageVerticalAlignmentProperty.Name))
            {
                m_Part_Image.VerticalAlignment = ImageVerticalAlignment;
            }

            //Image Horizontal Alignment Updated
            if (propertyName.Equals(GadgetProperties.ImageHorizontalAlignmentProperty.Name))
            {
                m_Part_Image.HorizontalAlignment = ImageHorizontalAlignment;
            }

            //Image Source Updated
            if (propertyName.Equals(GadgetProperties.SourceProperty.Name))
            {
                // Goes through the ImageResource setter, which unsubscribes from the previous
                // resource and sets the new image source.
                ImageResource = HmiResourcesManager.Current.GetImageResource(Source);
            }

            //Value visible Updated
            if (propertyName.Equals(GadgetProperties.ValueVisibleProperty.Name))
            {
                if (ValueVisible)
                {
                    // The Contains check keeps the evaluator from being added twice when
                    // ValueVisible is set to true repeatedly.
                    if (!m_Part_TextBlock.WrappedItem.Evaluators.Contains(m_Part_TextValueEvaluator))
                    {
                        m_Part_TextBlock.WrappedItem.Evaluators.Add(m_Part_TextValueEvaluator);
                    }
                }
                else
                {
                    m_Part_TextBlock.WrappedItem.Evaluators.Remove(m_Part_TextValueEvaluator);
                }

                // ValuePreview depends on ValueVisible, switching between plain Text and the
                // formatted sample.
                m_Part_TextBlock.Text = ValuePreview;
            }
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName.Equals(nameof(ImageResource)))
            {
                // Reacts to the change raised by the ImageResource setter, so a newly assigned
                // resource is sized for the current content area and stretch.
                UpdateImageSize(m_Part_Image, ContentWidth, ContentHeight, ImageResource, Stretch, ImageRotation.Degrees0);
            }
        }

        #endregion

        #region Action Handling

        /// <summary>
        /// Takes the previous action out of the panel's action list before adding a new one, so
        /// repeated export calls leave exactly one input action. A known elementary type gives an
        /// analog input action with the Min, Max and Step values, or 0, 100 and 1 when they are
        /// unset. A null type falls back to a string text input. The action opens on left press,
        /// titled with the gadget name.
        /// </summary>
        void UpdateTextInputAction(ElementaryType elementaryType)
        {
            if (m_Part_InputValueAction != null)
            {
                m_Part_LayoutPanel.WrappedItem.Actions.Remove(m_Part_InputValueAction);
                m_Part_InputValueAction = null;
            }

            if (elementaryType != null)
            {
                m_Part_InputValueAction = CreateAnalogInputActionOrDefault(elementaryType, MinValue ?? 0, MaxValue ?? 100, StepValue ?? 1, ElementaryType.Int);
            }
            else
            {
                m_Part_InputValueAction = new TextInputStringSetValueAction();
            }

            m_Part_InputValueAction.Title = Name;
            m_Part_InputValueAction.Event = "onLeftDown";
            // Null when no variable is linked.
            m_Part_InputValueAction.VariableReference = m_ValueVariable?.Uri;
            m_Part_LayoutPanel.WrappedItem.Actions.Add(m_Part_InputValueAction);

        }

        #endregion

        #region HMI Generation

        public override HmiElement GetHmiData()
        {
            // Rebuilds the input action from the variable's current elementary type, so export
            // always reflects the latest link. The call mutates the panel's wrapped item before
            // returning it.
            UpdateTextInputAction(GetElementaryTypeForLink(this, GadgetProperties.VariableProperty, null));
            // The evaluator reads the same variable the input action writes.
            m_Part_TextValueEvaluator.VariableReference = m_ValueVariable != null ? m_ValueVariable.Uri : null;

            return m_Part_LayoutPanel.WrappedItem;
        }

        #endregion

        #region LinkedVariable

        /// <summary>
        /// Yields zero or one item, depending on whether a value variable is linked.
        /// </summary>
        public IEnumerable<LinkedVariable> LinkedVariables
        {
            get
            {
                if (m_ValueVariable != null)
                {
                    yield return m_ValueVariable;
                }
            }
        }

        #endregion

        #region RelatedFile

        /// <summary>
        /// Always yields exactly one entry, built from Source whatever its value.
        /// </summary>
        public IEnumerable<RelatedFileInfo> RelatedFiles
        {
            get
            {
                yield return RelatedFileInfo.Create(Source, GadgetProperties.SourceProperty);
            }
        }

        #endregion

        #region Property

        /// <summary>
        /// Builds what the editor shows in place of a live value. Each '#' in Format becomes 'X'
        /// for a string variable or '0' otherwise, so Format "##.#" previews as "XX.X" or "00.0".
        /// The result is combined with Text, Unit and AutomatedSpaces, and each "%%" is turned into
        /// one "%" for literal display.
        /// </summary>
        private string ValuePreview
        {
            get
            {
                if (!ValueVisible)
                {
                    return Text;
                }

                string FormattingString;
                if (HasStringVariable)
                {
                    FormattingString = (Format ?? string.Empty).Replace('#', 'X');
                }
                else
                {
                    FormattingString = (Format ?? string.Empty).Replace('#', '0');
                }

                return HmiTemplateExportHelpers.CombineFormattingString(Text, FormattingString, Unit, AutomatedSpaces).Replace("%%", "%");
            }
        }

        /// <summary>
        /// Runtime format string for the evaluator: "%s" for a string variable, otherwise a C
        /// format built from Format, combined with Text, Unit and AutomatedSpaces the same way as
        /// the preview but keeping "%%" escaped.
        /// </summary>
        private string StringFormat
        {
            get
            {
                string FormattingString;
                if (HasStringVariable)
                {
                    FormattingString = "%s";
                }
                else
                {
                    FormattingString = HmiTemplateExportHelpers.CreateCFormattingString(Format);
                }

                return HmiTemplateExportHelpers.CombineFormattingString(Text, FormattingString, Unit, AutomatedSpaces);
            }
        }

        /// <summary>
        /// Looks for a type in this order: the link's offset-data type section, then a type section
        /// from the Variable property, and only when that lookup fails the variable's own type.
        /// Returns false when none resolves, for example when no variable is set.
        /// </summary>
        public bool HasStringVariable
        {
            get
            {
                var section = m_ValueVariable?.OffsetData?.TypeSection;
                RALROVO.SharkPLC.Compiler.STLib.Type type = null;
                if (section == null)
                {
                    var variable = GadgetProperties.VariableProperty.Get(WrappedItem);
                    if(!LinkHelpers.TryGetTypeSection(variable, out section))
                    {
                        LinkHelpers.TryGetVariableType(variable, out type);
                    }
                }

                if(section != null)
                {
                    return section.IsStringType();
                }
                else if(type != null)
                {
                    return type.IsStringType();
                }
                return false;
            }
        }
        #endregion

        #region Disposing

        /// <summary>
        /// Releases the image resource handler before base disposal, so the resource no longer
        /// calls back into disposed parts.
        /// </summary>
        protected override void OnDisposing()
        {
            if (m_ImageResourceSubscription != null)
            {
                m_ImageResourceSubscription.Dispose();
                m_ImageResourceSubscription = null;
            }

            base.OnDisposing();
        }

        #endregion
    }
}
