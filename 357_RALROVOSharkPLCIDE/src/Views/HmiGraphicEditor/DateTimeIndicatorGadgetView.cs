/*
 * Builds the editor view of a date/time indicator gadget: a layout panel holding a border
 * rectangle, a smaller background rectangle, an image and a text block, all created in
 * InitializeView from the wrapped item's gadget properties. OnWrappedItemPropertyChanged then
 * pushes each changed property to the parts that depend on it, so the parts stay in step with the
 * item. The text block shows a preview built from the current UTC time. A TextValueEvaluator
 * attached to the text block carries the combined format string and time zone, and GetHmiData
 * copies the linked variable's Uri into it before returning the panel's item. The ImageResource
 * setter holds a change subscription on the current image resource until the resource is replaced
 * or the view is disposed.
 */
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiData;
using Point = System.Windows.Point;
using Rectangle = RALROVO.SharkPLC.IDE.HmiData.Rectangle;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// Also reports its image file through IRelatedFiles and its bound variable through
    /// ILinkedVariables. DateTimeSetterGadgetView derives from this class and reuses the protected
    /// parts.
    /// </summary>
    public class DateTimeIndicatorGadgetView : GadgetBaseView, IRelatedFiles, ILinkedVariables
    {
        #region definitions
            protected RectangleView m_Part_BorderRectangle;
            protected RectangleView m_Part_BackgroundRectangle;
            protected LayoutPanelView m_Part_LayoutPanel;
            protected TextBlockView m_Part_TextBlock;
            protected ImageView m_Part_Image;
            /// <summary>
            /// Attached to the text block's item; holds the format string with its tokens still
            /// unfilled, the time zone and the variable reference.
            /// </summary>
            protected TextValueEvaluator m_Part_TextValueEvaluator;
            /// <summary>
            /// Null when the item has no variable data; rebuilt whenever the variable property
            /// changes.
            /// </summary>
            protected LinkedVariable m_SourceVariable;
        #endregion definitions

        #region properties
        
        public ItemReference Source
        {
            get => GadgetProperties.SourceProperty.Get(WrappedItem);
            set => GadgetProperties.SourceProperty.Set(WrappedItem, value);
        }

        /// <summary>
        /// Passed only to the text evaluator; the design-time preview ignores it and always uses
        /// UTC.
        /// </summary>
        public string TimeZone
        {
            get => GadgetProperties.TimeZoneProperty.Get(WrappedItem);
            set => GadgetProperties.TimeZoneProperty.Set(WrappedItem, value);
        }

        /// <summary>
        /// When true, a single space is put between non-empty text and the format or postfix; see
        /// CombineDateTimeFormatString.
        /// </summary>
        public bool AutomatedSpaces
        {
            get => GadgetProperties.AutomatedSpacesProperty.Get(WrappedItem);
            set => GadgetProperties.AutomatedSpacesProperty.Set(WrappedItem, value);
        }

        public bool UseTargetDeviceRtc
        {
            get => GadgetProperties.UseTargetDeviceRTCProperty.Get(WrappedItem);
            set => GadgetProperties.UseTargetDeviceRTCProperty.Set(WrappedItem, value);
        }

        private HmiImageResource m_ImageResource;

        /// <summary>
        /// Handle for the current resource's Image change handler; disposed when the resource is
        /// replaced and in OnDisposing.
        /// </summary>
        private IDisposable m_ImageResourceSubscription;

        public HmiImageResource ImageResource
        {
            get => m_ImageResource;
            set
            {
                // The old subscription is dropped before the field changes, so a replaced resource
                // no longer updates this view.
                if (m_ImageResourceSubscription != null)
                {
                    m_ImageResourceSubscription.Dispose();
                    m_ImageResourceSubscription = null;
                }

                DoPropertyChange(ref m_ImageResource, nameof(ImageResource), value);

                if (m_ImageResource != null)
                {
                    // Keeps the image part in step when the resource's Image changes later. The
                    // handler reads the field, so it follows whichever resource is current.
                    m_ImageResourceSubscription = m_ImageResource.AddPropertyChangedHandler(_ =>
                    {
                        m_Part_Image.Source = m_ImageResource.Source;
                        UpdateImageSize(m_Part_Image, ContentWidth, ContentHeight, ImageResource, Stretch, ImageRotation.Degrees0);
                    },
                    nameof(m_ImageResource.Image));

                    m_Part_Image.Source = m_ImageResource.Source;
                }
                else
                {
                    // With no resource the image part shows nothing.
                    m_Part_Image.Source = null;
                }
            }
        }

        #endregion properties

        /// <summary>
        /// Creates a new gadget item with the name dateTimeIndicator.
        /// </summary>
        public DateTimeIndicatorGadgetView(object parent)
            : this(new GadgetBase("dateTimeIndicator"), parent)
        { }

        public DateTimeIndicatorGadgetView(GadgetBase gadgetBase, object parent)
            : base(gadgetBase, parent)
        {
            // InitializeView is virtual, so a derived class's override runs here, before that
            // class's own constructor body.
            this.InitializeView();
        }

        protected override void InitializeView()
        {
            base.InitializeView();
            var variableData = GadgetProperties.VariableProperty.Get(WrappedItem);
            if (variableData != null)
            {
                // Wraps the stored variable data so it can be listed by LinkedVariables and turned
                // into a Uri in GetHmiData.
                m_SourceVariable = new LinkedVariable(GadgetProperties.VariableProperty, variableData, false);
            }
            else
            {
                m_SourceVariable = null;
            }
            m_Part_BorderRectangle = new RectangleView(new Rectangle())
            {
                Fill = GetBrush(BorderColor),
                Width = Width,
                Height = Height,
                CornerRadius = CappedCornerRadius
            };
            // Inset background sized to the content area. Its corner radius is the outer radius
            // minus the border thickness, floored at 0, so a radius of 4 with a thickness of 6
            // gives 0 rather than -2.
            m_Part_BackgroundRectangle = new RectangleView(new Rectangle())
            {
                Fill = GetBrush(Background),
                HorizontalAlignment =  HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Width = ContentWidth,
                Height = ContentHeight,
                CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0)
            };
            
            // create image
            m_Part_Image = new ImageView(new Image())
            {
                HorizontalAlignment = ImageHorizontalAlignment,
                VerticalAlignment = ImageVerticalAlignment,
                ImageStretch = GadgetImageStretchHelpers.IsStretch(Stretch),
                ShowAlternateText = false
            };
            // Resolves Source to a resource. Assigning through the property also installs the
            // change subscription and sets the image source.
            ImageResource = HmiResourcesManager.Current.GetImageResource(Source);
            if (ImageResource == null)
            {
                // Sizes the image part even when Source resolves to no resource.
                UpdateImageSize(m_Part_Image, ContentWidth, ContentHeight, ImageResource, Stretch, ImageRotation.Degrees0);
            }
            // The text shown in the editor is a static preview built from the current UTC time,
            // not the linked variable's value.
            m_Part_TextBlock = new TextBlockView(new TextBlock())
            {
                FontSize = FontSize,
                FontFamily = HmiGraphicTemplateManager.Current.GetFontFamily(FontFamily),
                FontWeight = BoldText ? FontWeights.Bold : FontWeights.Normal,
                FontStyle = ItalicText ? FontStyles.Italic : FontStyles.Normal,
                Color = GetBrush(Foreground),
                HorizontalAlignment = HorizontalAlignment,
                VerticalAlignment = VerticalAlignment,
                Text = CreateDateTimeFormatPreview(GadgetProperties.TextProperty.Get(WrappedItem), _Format, null, AutomatedSpaces)
            };
            // Gets the same text and format as the preview, but with the tokens left in place for
            // later evaluation.
            m_Part_TextValueEvaluator = new TextValueEvaluator()
            {
                StringFormat = CombineDateTimeFormatString(GadgetProperties.TextProperty.Get(WrappedItem), _Format, null, this.AutomatedSpaces),
                TimeZone = TimeZone
            };
            m_Part_TextBlock.WrappedItem.Evaluators.Add(m_Part_TextValueEvaluator);

            m_Part_LayoutPanel = new LayoutPanelView(new LayoutPanel())
            {
                Width = Width,
                Height = Height,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            // Children are added in this order: border, background, image, text.
            m_Part_LayoutPanel.AddChild(m_Part_BorderRectangle);
            m_Part_LayoutPanel.AddChild(m_Part_BackgroundRectangle);
            m_Part_LayoutPanel.AddChild(m_Part_Image);
            m_Part_LayoutPanel.AddChild(m_Part_TextBlock);
            m_Part_LayoutPanel.Top = Top;
            m_Part_LayoutPanel.Left = Left;
            m_Part_LayoutPanel.GadgetName = "dateTimeIndicator";
            m_Part_LayoutPanel.MetadataName = Name;
            m_Part_LayoutPanel.MetadataTooltip = Tooltip;
            this.View = m_Part_LayoutPanel;
        }

        /// <summary>
        /// The variable's Uri is copied into the evaluator here rather than when the variable
        /// changes, so the returned item uses the variable that is current at this call. With no
        /// variable the reference is cleared.
        /// </summary>
        public override HmiElement GetHmiData()
        {
            if (m_SourceVariable != null)
            {
                m_Part_TextValueEvaluator.VariableReference = m_SourceVariable.Uri;
            }
            else
            {
                m_Part_TextValueEvaluator.VariableReference = null;
            }
            return m_Part_LayoutPanel.WrappedItem;
        }

        /// <summary>
        /// Each changed property updates only the parts that depend on it; a name that matches no
        /// branch is ignored.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);
            if (propertyName.Equals(ItemProperties.NameProperty.Name))
            {
                m_Part_LayoutPanel.MetadataName = Name;
            }

            if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
            {
                m_Part_LayoutPanel.MetadataTooltip = Tooltip;
            }

            if (propertyName.Equals(GadgetProperties.BackgroundProperty.Name))
            {
                m_Part_BackgroundRectangle.Fill = GetBrush(Background);
            }

            if (propertyName.Equals(GadgetProperties.BorderColorProperty.Name))
            {
                m_Part_BorderRectangle.Fill = GetBrush(BorderColor);
            }

            // Thickness changes the content area, so the background's size and inner radius and
            // the image size are all recomputed.
            if (propertyName.Equals(GadgetProperties.BorderThicknessProperty.Name))
            {
                m_Part_BackgroundRectangle.CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
                m_Part_BackgroundRectangle.Width = ContentWidth;
                m_Part_BackgroundRectangle.Height = ContentHeight;
                UpdateImageSize(m_Part_Image, ContentWidth, ContentHeight, ImageResource, Stretch, ImageRotation.Degrees0);
            }

            if (propertyName.Equals(GadgetProperties.CornerRadiusProperty.Name))
            {
                m_Part_BorderRectangle.CornerRadius = CappedCornerRadius;
                m_Part_BackgroundRectangle.CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
            }

            if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
            {
                m_Part_BorderRectangle.Width = m_Part_LayoutPanel.Width = Width;
                m_Part_BackgroundRectangle.Width = ContentWidth;
                m_Part_BackgroundRectangle.Height = ContentHeight;
                UpdateImageSize(m_Part_Image, ContentWidth, ContentHeight, ImageResource, Stretch, ImageRotation.Degrees0);
                // Re-enters with the corner radius name so both radii are recomputed after the
                // size change; the Height branch does the same.
                OnWrappedItemPropertyChanged(GadgetProperties.CornerRadiusProperty.Name);
            }

            if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
            {
                m_Part_BorderRectangle.Height = m_Part_LayoutPanel.Height = Height;
                m_Part_BackgroundRectangle.Width = ContentWidth;
                m_Part_BackgroundRectangle.Height = ContentHeight;
                UpdateImageSize(m_Part_Image, ContentWidth, ContentHeight, ImageResource, Stretch, ImageRotation.Degrees0);
                OnWrappedItemPropertyChanged(GadgetProperties.CornerRadiusProperty.Name);
            }

            if (propertyName.Equals(GadgetProperties.TopProperty.Name))
            {
                m_Part_LayoutPanel.Top = Top;
            }

            if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
            {
                m_Part_LayoutPanel.Left = Left;
            }

            if (propertyName.Equals(GadgetProperties.VerticalAlignmentProperty.Name))
            {
                m_Part_TextBlock.VerticalAlignment = VerticalAlignment;
            }

            if (propertyName.Equals(GadgetProperties.HorizontalAlignmentProperty.Name))
            {
                m_Part_TextBlock.HorizontalAlignment = HorizontalAlignment;
            }

            if (propertyName.Equals(GadgetProperties.ImageVerticalAlignmentProperty.Name))
            {
                m_Part_Image.VerticalAlignment = ImageVerticalAlignment;
            }

            if (propertyName.Equals(GadgetProperties.ImageHorizontalAlignmentProperty.Name))
            {
                m_Part_Image.HorizontalAlignment = ImageHorizontalAlignment;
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
            }

            if (propertyName.Equals(GadgetProperties.SourceProperty.Name))
            {
                ImageResource = HmiResourcesManager.Current.GetImageResource(Source);
            }


            // Only the evaluator uses the zone; the preview text stays in UTC.
            if (propertyName.Equals(GadgetProperties.TimeZoneProperty.Name))
            {
                m_Part_TextValueEvaluator.TimeZone = TimeZone;
            }

            // Rebuilds only the linked variable; the evaluator's reference is refreshed in
            // GetHmiData.
            if (propertyName.Equals(GadgetProperties.VariableProperty.Name))
            {
                var variableData = GadgetProperties.VariableProperty.Get(WrappedItem);
                if (variableData != null)
                {
                    m_SourceVariable = new LinkedVariable(GadgetProperties.VariableProperty, variableData, false);
                }
                else
                {
                    m_SourceVariable = null;
                }
            }

            // Format, text and spacing feed both strings, so a change to any of them rebuilds the
            // preview and the evaluator format together.
            if (propertyName.Equals(GadgetProperties.FormatProperty.Name) ||
                propertyName.Equals(GadgetProperties.TextProperty.Name) ||
                propertyName.Equals(GadgetProperties.AutomatedSpacesProperty.Name))
            {
                m_Part_TextBlock.Text = CreateDateTimeFormatPreview(GadgetProperties.TextProperty.Get(WrappedItem), _Format, null, AutomatedSpaces);
                m_Part_TextValueEvaluator.StringFormat = CombineDateTimeFormatString(GadgetProperties.TextProperty.Get(WrappedItem), _Format, null, AutomatedSpaces);
            }
            if (propertyName.Equals(GadgetProperties.StretchProperty.Name))
            {
                m_Part_Image.ImageStretch = GadgetImageStretchHelpers.IsStretch(Stretch);
                UpdateImageSize(m_Part_Image, ContentWidth, ContentHeight, ImageResource, Stretch, ImageRotation.Degrees0);
            }
        }

        /// <summary>
        /// Reacts to this view's own ImageResource change notification by resizing the image to the
        /// content area.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName.Equals(nameof(ImageResource)))
            {
                UpdateImageSize(m_Part_Image, ContentWidth, ContentHeight, ImageResource, Stretch, ImageRotation.Degrees0);
            }
        }

        /// <summary>
        /// Turns the stored Format into token form by prefixing each of d, m, Y, H, M, S and F with
        /// %, so "d.m.Y H:M" becomes "%d.%m.%Y %H:%M". A null Format gives an empty string. The
        /// replacements are case-sensitive, so m and M stay distinct, and no inserted % is itself
        /// one of the replaced letters.
        /// </summary>
        private string _Format
        {
            get
            {
                StringBuilder sb = new StringBuilder(Format ?? string.Empty);
                return sb.Replace("d", "%d")
                    .Replace("m", "%m")
                    .Replace("Y", "%Y")
                    .Replace("H", "%H")
                    .Replace("M", "%M")
                    .Replace("S", "%S")
                    .Replace("F", "%F")
                    .ToString();
            }
        }

        /// <summary>
        /// Joins literal text, format and an optional postfix into one format string. Percent signs
        /// in the text and postfix are doubled so they are kept apart from the tokens. A format of
        /// exactly # becomes %1s. With automatedSpaces, a space goes before the format or postfix
        /// only when the text so far is non-empty. Example: text "Time:", format "%H:%M", no
        /// postfix and spaces on give "Time: %H:%M"; with spaces off the result is "Time:%H:%M". An
        /// empty format and postfix return just the escaped text.
        /// </summary>
        private string CombineDateTimeFormatString(string text, string format, string postfix, bool automatedSpaces)
        {
            text = (text ?? string.Empty).Replace("%", "%%");
            if (!string.IsNullOrEmpty(format))
            {
                if (format == "#")
                {
                    format = "%1s";
                }
                if (automatedSpaces && !string.IsNullOrEmpty(text))
                {
                    text += " ";
                }
                text += format;
            }

            if (!string.IsNullOrEmpty(postfix))
            {
                if (automatedSpaces && !string.IsNullOrEmpty(text))
                {
                    text += " ";
                }
                text += postfix.Replace("%", "%%");
            }
            return text;
        }
        /// <summary>
        /// Fills each token with the current UTC value, zero-padded: day 5 gives 05, and 7
        /// milliseconds give 007. It then joins the result with the text and postfix as
        /// CombineDateTimeFormatString does. Any other characters in the format pass through
        /// unchanged.
        /// </summary>
        private string CreateDateTimeFormatPreview(string text, string format, string postfix, bool automatedSpaces)
        {
            DateTime now = DateTime.UtcNow;
            StringBuilder sb = new StringBuilder(format);
            sb = sb.Replace("%d", now.Day.ToString("00"))
                .Replace("%m", now.Month.ToString("00"))
                .Replace("%Y", now.Year.ToString("0000"))
                .Replace("%H", now.Hour.ToString("00"))
                .Replace("%M", now.Minute.ToString("00"))
                .Replace("%S", now.Second.ToString("00"))
                .Replace("%F", now.Millisecond.ToString("000"));
            return CombineDateTimeFormatString(text, sb.ToString(), postfix, automatedSpaces);
        }

        public override void ExportStarted()
        {
            base.ExportStarted();
            // The preview text is cleared while an export runs and restored by ExportFinished, so
            // the exported text block carries no preview time.
            m_Part_TextBlock.Text = string.Empty;
        }

        public override void ExportFinished()
        {
            base.ExportFinished();
            m_Part_TextBlock.Text = CreateDateTimeFormatPreview(GadgetProperties.TextProperty.Get(WrappedItem), _Format, null, AutomatedSpaces);
        }

        public virtual IEnumerable<RelatedFileInfo> RelatedFiles
        {
            get
            {
                // Always yields exactly one entry, built from Source.
                yield return RelatedFileInfo.Create(Source, GadgetProperties.SourceProperty);
            }
        }

        public IEnumerable<LinkedVariable> LinkedVariables
        {
            get
            {
                // Yields nothing when no variable is linked.
                if (m_SourceVariable != null)
                {
                    yield return m_SourceVariable;
                }
            }
        }

        protected override void OnDisposing()
        {
            // Drops the image resource handler before base disposal, so the resource no longer
            // calls into this view.
            if (m_ImageResourceSubscription != null)
            {
                m_ImageResourceSubscription.Dispose();
                m_ImageResourceSubscription = null;
            }
            base.OnDisposing();
        }
    }
}
