using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiData.MenuModel;
using RALROVO.SharkPLC.IDE.HmiData.MenuModel.Gadgets;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Text.TextGadgetExport
{

    /// <summary>
    /// Exports <see cref="StaticText"/> gadget
    /// </summary>
    public class StaticTextGadgetExporter : TextGadgetExporterBase
    {

        private string m_DisplayName;

        #region [ctor]

        /// <summary>
        /// Creates instance of <see cref="StaticTextGadgetExporter"/>
        /// </summary>
        /// <param name="entry">Menu entry</param>
        /// <param name="exportHandler">Export handler</param>
        public StaticTextGadgetExporter(HmiTextMenuEntry entry, ITextGadgetExportHandler exportHandler)
            : base(entry, exportHandler)
        {
            // The display name is read once at construction, so later changes to the gadget
            // property are not seen by GetHmiData.
            m_DisplayName = HmiTextGadgetProperties.DisplayNameLcd.Get(Gadget);
        }
        #endregion [ctor]

        /// <summary>
        /// Gets the a generated HMI data item.
        /// </summary>
        /// <returns>A generated HMi data item</returns>
        public override LcdMenuGadget GetHmiData()
        {
            // The text goes through localization, percent escaping and normalization; a null
            // display name exports as the processed empty string.
            return new StaticText()
            {
                Text = this.ProcessSingleText(m_DisplayName)
            };
        }
    }
}
