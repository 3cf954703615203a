using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.HmiData.MenuModel;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Text.TextGadgetExport
{
    /// <summary>
    /// Base class for text gadget exporter creation.
    /// </summary>
    public abstract class TextGadgetExporterBase
    {
        /// <summary>
        /// Backing variable for <see cref="ExportHandler"/> property.
        /// </summary>
        private ITextGadgetExportHandler m_ExportHandler;

        /// <summary>
        /// Backing variable for <see cref="Children"/> property.
        /// </summary>
        private TextGadgetExporterBase[] m_Children;

        /// <summary>
        /// The menu entry for which the UI element should be generated
        /// </summary>
        protected HmiTextMenuEntry m_MenuEntry;

        #region [ctor]

        /// <summary>
        /// Creates instance of <see cref="TextGadgetExporterBase"/>
        /// </summary>
        /// <param name="entry">Menu entry</param>
        /// <param name="exportHandler">Export handler</param>
        public TextGadgetExporterBase(HmiTextMenuEntry entry, ITextGadgetExportHandler exportHandler)
        {
            // The entry is kept rather than the gadget, so Gadget always reflects the entry's
            // current gadget.
            m_MenuEntry = entry;
            m_ExportHandler = exportHandler;
        }
        #endregion [ctor]

        #region [properties]

        /// <summary>
        /// Gets or sets the Children
        /// </summary>
        /// <value>The Children</value>
        public TextGadgetExporterBase[] Children
        {
            get
            {
                return m_Children;
            }
            set
            {
                m_Children = value;
            }
        }

        /// <summary>
        /// Gets the gadget
        /// </summary>
        public IHmiTextGadget Gadget
        {
            get
            {
                return m_MenuEntry.Gadget;
            }
        }

        /// <summary>
        /// Gets the entry
        /// </summary>
        public HmiTextMenuEntry Entry
        {
            get
            {
                return m_MenuEntry;
            }
        }
        #endregion [properties]

        /// <summary>
        /// Gets the a generated HMI data item.
        /// </summary>
        /// <returns>A generated HMi data item</returns>
        public abstract RALROVO.SharkPLC.IDE.HmiData.MenuModel.LcdMenuGadget GetHmiData();
        #region [Helpers]

        /// <summary>
        /// Returns the localized text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>The localized text.</returns>
        protected string GetLanguagedText(string text)
        {
            return m_ExportHandler.GetLanguagedText(text);
        }

        /// <summary>
        /// Normalizes the string.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>The normalized string.</returns>
        protected string NormalizeString(string text)
        {
            return m_ExportHandler.NormalizeString(text);
        }

        /// <summary>
        /// Escapes any percent sign in the specified display name.
        /// </summary>
        /// <param name="text">input.</param>
        /// <returns>Output.</returns>
        protected string EscapePercents(string text)
        {
            // Null and empty input are returned unchanged, so null stays null here.
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            // Each percent becomes a double percent so the text is not read as a format directive,
            // for example "50%" becomes "50%%".
            return text.Replace("%", "%%");
        }

        /// <summary>
        /// Processes the single text and translates it according to the specified language.
        /// </summary>
        /// <param name="displayName">Display name.</param>
        /// <param name="automatedSpaces">Indicates whether to add space after the string.</param>
        /// <returns>The processed text.</returns>
        protected string ProcessSingleText(string displayName, bool automatedSpaces = false)
        {
            // Order matters: localize first so translated text is escaped too, then escape before
            // normalizing, then append the space last so it survives normalization.
            string result = GetLanguagedText(displayName ?? string.Empty);
            result = EscapePercents(result);
            result = NormalizeString(result);
            if (automatedSpaces)
            {
                result += " ";
            }
            return result;
        }

        /// <summary>
        /// Processes the text with format.
        /// </summary>
        /// <param name="displayName">Display name.</param>
        /// <param name="formattingString">The formatting string.</param>
        /// <param name="unit">The unit.</param>
        /// <param name="automatedSpaces">Indicates if automated spaces should appear before and after <paramref name="displayName" />.</param>
        /// <param name="text">The processed text.</param>
        /// <param name="stringFormat">Format of the string.</param>
        protected void ProcessTextWithFormat(string displayName, string formattingString, string unit, bool automatedSpaces, out string text, out string stringFormat)
        {
            text = this.ProcessSingleText(displayName, automatedSpaces);
            // Commas are turned into dots before building the C format, so "0,00" is handled as
            // "0.00"; null or empty becomes an empty format.
            stringFormat = !string.IsNullOrEmpty(formattingString) ? formattingString.Replace(',', '.') : string.Empty;
            int axisMin, axisMax;
            // The axis limits produced here are not used by this method.
            stringFormat = HmiTemplateExportHelpers.CreateCFormattingString(stringFormat, out axisMin, out axisMax);
            // The unit and optional spacing are merged into the format, and the combined string is
            // normalized as a whole.
            stringFormat = HmiTemplateExportHelpers.CombineFormattingString(null, stringFormat, unit, automatedSpaces);
            stringFormat = NormalizeString(stringFormat);
        }

        /// <summary>
        /// Creates the state mappings.
        /// </summary>
        /// <param name="mappings">The mappings.</param>
        /// <returns>State mappings object.</returns>
        protected virtual ValueStateMappings CreateStateMappings(Definitions.LibraryModel.StateMappings mappings)
        {
            // A null mapping set stays null, while an empty one gives an empty ValueStateMappings.
            if (mappings == null)
            {
                return null;
            }
            var valueMappings = new List<ValueStateMapping>(mappings.Count);
            foreach (var mapping in mappings)
            {
                // Only the text is normalized; values pass through unchanged and the source order
                // is kept.
                valueMappings.Add(new ValueStateMapping()
                {
                    Text = this.NormalizeString(mapping.Text),
                    Value = mapping.Value,
                });
            }
            return new ValueStateMappings(valueMappings);
        }
        #endregion [Helpers]
    }
}
