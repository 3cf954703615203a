/*
 * Builds one DigitalIndicator menu gadget from a text menu entry. The constructor reads the value
 * link, display name, automated-spaces flag and the state mapping configured on the gadget.
 * GetHmiData writes the link's Uri, or null when the link is absent, and processes the display
 * text. It then sets a fixed format string and converts the stored mapping through the base
 * class's CreateStateMappings. LinkedVariables exposes the value link when it is set.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Text.TextGadgetExport 
{
    //-----------------------------------------------------------------------------------
    public class DigitalIndicatorGadgetExporter : TextGadgetExporterBase, ILinkedVariables 
    {
        private LinkedVariable m_ValueVariable;
        private Definitions.LibraryModel.StateMappings m_StateMappings;
        private string m_DisplayName;

        private bool m_AutomatedSpaces;

        //-------------------------------------------------------------------------------
        public DigitalIndicatorGadgetExporter(HmiTextMenuEntry entry, ITextGadgetExportHandler exportHandler) : base(entry, exportHandler)
        {
            var gadget = Gadget;
            // The value link is wrapped with the two-argument LinkedVariable form, unlike the
            // digital setter, which passes true.
            var valueVariable = HmiTextGadgetProperties.Link.Get(gadget);
            if(valueVariable != null)
            {
                m_ValueVariable = new LinkedVariable(HmiTextGadgetProperties.Link, valueVariable);
            }

            m_DisplayName = HmiTextGadgetProperties.DisplayNameLcd.Get(gadget);
            m_AutomatedSpaces = HmiTextGadgetProperties.AutomatedSpaces.Get(gadget);

            // The mapping is taken as configured on the gadget rather than built here, as the
            // boolean Tpg exporter does.
            m_StateMappings = HmiTextGadgetProperties.StatesMapping.Get(gadget);
        }

        //-------------------------------------------------------------------------------------------
        public override HmiData.MenuModel.LcdMenuGadget GetHmiData()
        {
            var gadget = new HmiData.MenuModel.Gadgets.DigitalIndicator();


            // An absent link leaves VariableReference null, but the gadget is still returned.
            if(m_ValueVariable != null)
            {
                gadget.VariableReference = m_ValueVariable.Uri;
            }
            else
            {
                gadget.VariableReference = null;
            }

            gadget.Text = ProcessSingleText(m_DisplayName, m_AutomatedSpaces);
            // The format is fixed rather than derived from a formatting string.
            gadget.StringFormat = "%1s";
            gadget.ValueStateMappings = CreateStateMappings(m_StateMappings);


            return gadget;
        }

        //-------------------------------------------------------------------------------------------
        public IEnumerable<LinkedVariable> LinkedVariables
        { 
            // Yields the value link once if it exists; otherwise the sequence is empty.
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
