/*
 * Builds one DigitalSetter menu gadget from a text menu entry. The constructor reads the value
 * link, display name, automated-spaces flag and the state mapping configured on the gadget.
 * GetHmiData writes the link's Uri, or null when absent, and processes the display text. It then
 * sets a fixed format string and converts the mapping with CreateStateMappings. LinkedVariables
 * exposes the value link when it is set.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Text.TextGadgetExport 
{
    //-----------------------------------------------------------------------------------
    public class DigitalSetterGadgetExporter : TextGadgetExporterBase, ILinkedVariables 
    {
        private LinkedVariable m_ValueVariable;
        private Definitions.LibraryModel.StateMappings m_StateMappings;
        private string m_DisplayName;

        private bool m_AutomatedSpaces;

        //-------------------------------------------------------------------------------
        public DigitalSetterGadgetExporter(HmiTextMenuEntry entry, ITextGadgetExportHandler exportHandler) : base(entry, exportHandler)
        {
            var gadget = Gadget;
            var valueVariable = HmiTextGadgetProperties.Link.Get(gadget);
            if(valueVariable != null)
            {
                // The value link is wrapped with true as the third argument, unlike the digital
                // indicator's two-argument form.
                m_ValueVariable = new LinkedVariable(HmiTextGadgetProperties.Link, valueVariable, true);
            }

            m_DisplayName = HmiTextGadgetProperties.DisplayNameLcd.Get(gadget);
            m_AutomatedSpaces = HmiTextGadgetProperties.AutomatedSpaces.Get(gadget);

            // The configured mapping is stored as read and converted only when GetHmiData runs.
            m_StateMappings = HmiTextGadgetProperties.StatesMapping.Get(gadget);
        }

        //-------------------------------------------------------------------------------------------
        public override HmiData.MenuModel.LcdMenuGadget GetHmiData()
        {
            var gadget = new HmiData.MenuModel.Gadgets.DigitalSetter();

            // A missing value link is written as a null VariableReference.
            if(m_ValueVariable != null)
            {
                gadget.VariableReference = m_ValueVariable.Uri;
            }
            else
            {
                gadget.VariableReference = null;
            }

            gadget.Text = ProcessSingleText(m_DisplayName, m_AutomatedSpaces);
            gadget.StringFormat = "%1s";
            // The conversion runs on every call, so each returned gadget gets its own converted
            // mapping.
            gadget.ValueStateMappings = CreateStateMappings(m_StateMappings);

            return gadget;
        }

        //-------------------------------------------------------------------------------------------
        public IEnumerable<LinkedVariable> LinkedVariables
        { 
            // Yields at most one item, the value link, and only when it exists.
            get
            {
                if(m_ValueVariable != null)
                {
                    yield return m_ValueVariable;
                }
            }
        }
    }
}
