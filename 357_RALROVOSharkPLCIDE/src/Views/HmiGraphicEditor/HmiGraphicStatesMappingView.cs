/*
 * Editable view model for one state mapping of an HMI graphic. The constructor copies image, font,
 * style and color settings out of an HmiGraphicStateMapping. Properties raise change notifications
 * through DoPropertyChange as they are edited, and GetHmiStateMapping builds a new mapping from
 * the current values. Font size is edited as text and reaches FontSize only when it parses as an
 * integer; otherwise an error message is set.
 */
using System.Windows.Media;
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views;

using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    public class HmiGraphicStatesMappingView : HmiStatesMappingViewBase<HmiGraphicStateMapping>, IFocusSelectOnLoad
    {
        private ItemReference m_ImageSource;
        public ItemReference ImageSource
        {
            get { return m_ImageSource; }
            // ImageName is computed from the image reference, so its change is raised together
            // with ImageSource.
            set { DoPropertyChange(ref m_ImageSource, "ImageSource", value); RaisePropertyChanged("ImageName"); }
        }

        public string ImageName
        {
            get { return m_ImageSource.GetName(); }
        }

        private Color m_ForegroundColor;
        public Color ForegroundColor
        {
            get { return m_ForegroundColor; }
            set { DoPropertyChange(ref m_ForegroundColor, "ForegroundColor", value); }
        }

        private Color m_BackgroundColor;
        public Color BackgroundColor
        {
            get { return m_BackgroundColor; }
            set { DoPropertyChange(ref m_BackgroundColor, "BackgroundColor", value); }
        }

        private string m_FontFamily;
        public string FontFamily
        {
            get { return m_FontFamily; }
            set { DoPropertyChange(ref m_FontFamily, "FontFamily", value); }
        }

        /// <summary>
        /// Holds the font size exactly as typed, which may be invalid, while FontSize keeps the
        /// last value that parsed.
        /// </summary>
        private string m_UnparsedFontSize;
        public string UnparsedFontSize
        {
            get { return m_UnparsedFontSize; }
            set
            {
                DoPropertyChange(ref m_UnparsedFontSize, "UnparsedFontSize", value);

                int parsedFontSize;

                // For example, "14" clears the error and sets FontSize to 14, while "14pt" sets
                // the error message and leaves FontSize at its previous value.
                if (int.TryParse(m_UnparsedFontSize, out parsedFontSize))
                {
                    ErrorMessage = null;
                    FontSize = parsedFontSize;
                }
                else
                {
                    ErrorMessage = SH.Format(GT._("Invalid font size {0}"), m_UnparsedFontSize);
                }
            }
        }

        private int m_FontSize;
        public int FontSize
        {
            get { return m_FontSize; }
            set { DoPropertyChange(ref m_FontSize, "FontSize", value); }
        }

        private bool m_Bold;
        public bool Bold
        {
            get { return m_Bold; }
            set { DoPropertyChange(ref m_Bold, "Bold", value); }
        }

        private bool m_Italic;
        public bool Italic
        {
            get { return m_Italic; }
            set { DoPropertyChange(ref m_Italic, "Italic", value); }
        }

        private bool m_IsValueEditable;
        public bool IsValueEditable
        {
            get { return m_IsValueEditable; }
            set { DoPropertyChange(ref m_IsValueEditable, "IsValueEditable", value); }
        }

        private bool m_IsImageAllowed;
        public bool IsImageAllowed
        {
            get { return m_IsImageAllowed; }
            set { DoPropertyChange(ref m_IsImageAllowed, "IsImageAllowed", value); }
        }

        /// <summary>
        /// FocusOnLoad and SelectOnLoad are plain flags with no change notification.
        /// </summary>
        private bool m_FocusOnLoad;
        public bool FocusOnLoad
        {
            get { return m_FocusOnLoad; }
            set { m_FocusOnLoad = value; }
        }

        private bool m_SelectOnLoad;
        public bool SelectOnLoad
        {
            get { return m_SelectOnLoad; }
            set { m_SelectOnLoad = value; }
        }

        private bool m_IsDefault;
        public bool IsDefault
        {
            get { return m_IsDefault; }
            set { DoPropertyChange(ref m_IsDefault, "IsDefault", value); }
        }

        public HmiGraphicStatesMappingView(HmiGraphicStateMapping stateMapping, int orderIndex = 0, bool isDefault = false)
            : base(stateMapping, orderIndex)
        {
            ImageSource = stateMapping.ImageSource;
            FontFamily = stateMapping.FontFamily;
            // The font size goes through the text setter, so parsing sets FontSize and clears
            // ErrorMessage instead of FontSize being assigned directly.
            UnparsedFontSize = stateMapping.FontSize.ToString();
            Bold = stateMapping.Bold;
            Italic = stateMapping.Italic;
            
            Color foreColor;
            // A stored color that cannot be converted falls back to white for the foreground and
            // to transparent for the background.
            ForegroundColor = ColorConverterHelper.TryConvertToColor(stateMapping.ForegroundColor, out foreColor) ? foreColor : Colors.White;

            Color backColor;
            BackgroundColor = ColorConverterHelper.TryConvertToColor(stateMapping.BackgroundColor, out backColor) ? backColor : Colors.Transparent;

            IsValueEditable = stateMapping.IsValueEditable;
            IsImageAllowed = stateMapping.IsImageAllowed;
            IsDefault = isDefault;
        }

        public override string ToString()
        {
            // Shows the inherited Value followed by the text, or by the image source when one is
            // set.
            if(ImageSource == null)
            {
                return string.Format("{0}: {1}", Value, Text);
            }
            else
            {
                return string.Format("{0}: {1}", Value, ImageSource);
            }
        }

        public override HmiGraphicStateMapping GetHmiStateMapping()
        {
            // Colors are written back with Color.ToString, which gives a hex string in #AARRGGBB
            // form; FontSize is the last parsed size, not the typed text.
            return new HmiGraphicStateMapping(Text, Value, ImageSource, FontFamily, FontSize, Bold, Italic, 
                IsValueEditable, IsImageAllowed, ForegroundColor.ToString(),BackgroundColor.ToString());
        }
    }
}
