/*
 * Builds one Login menu gadget holding a display text, a pin and a timeout. The constructor reads
 * these three values from Gadget. GetHmiData creates a new Login from them and converts the
 * timeout to whole minutes.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.HmiData.MenuModel.Gadgets;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Text.TextGadgetExport 
{
    //-----------------------------------------------------------------------------------
    public class LoginGadgetExporter : TextGadgetExporterBase 
    {
        private string         m_DisplayName;
        private string         m_Pin;
        private TimeSpan       m_Timeout;

        //-------------------------------------------------------------------------------
        public LoginGadgetExporter(HmiTextMenuEntry entry, ITextGadgetExportHandler exportHandler) : base(entry, exportHandler)
        {
            var gadget = Gadget;

            m_DisplayName = HmiTextGadgetProperties.DisplayNameLcd.Get(gadget);
            // The pin is kept as the string read from the gadget and copied to the output
            // unchanged.
            m_Pin = HmiTextGadgetProperties.Pin.Get(gadget);
            m_Timeout = HmiTextGadgetProperties.Timeout.Get(gadget);
        }

        //-------------------------------------------------------------------------------------------
        public override HmiData.MenuModel.LcdMenuGadget GetHmiData()
        {
            // Text is processed with automated spaces always off, since this exporter reads no
            // AutomatedSpaces property.
            var gadget = new Login()
            {
                Text = ProcessSingleText(m_DisplayName, false),
                Pin = m_Pin,
                Timeout = (int)m_Timeout.TotalMinutes,
            };

            return gadget;
        }
    }
}
