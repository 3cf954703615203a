/*
 * Builds one AnalogIndicator menu gadget from a text menu entry with a single value link. The
 * constructor reads the link, display name, formatting string, unit and automated-spaces flag from
 * Gadget. GetHmiData hands the text inputs to the base class's ProcessTextWithFormat, which
 * returns both the gadget text and its format string. LinkedVariables exposes the value link when
 * it is set.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.HmiData.MenuModel.Gadgets;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Text.TextGadgetExport 
{
    //-----------------------------------------------------------------------------------
    public class AnalogIndicatorGadgetExporter : TextGadgetExporterBase, ILinkedVariables 
    {
        private LinkedVariable m_ValueVariable;
        private string         m_DisplayName;
        private string         m_FormattingString;
        private string         m_Unit;
        private bool           m_AutomatedSpaces;

        //-------------------------------------------------------------------------------
        public AnalogIndicatorGadgetExporter(HmiTextMenuEntry entry, ITextGadgetExportHandler exportHandler) : base(entry, exportHandler)
        {
            var gadget = Gadget;
            // The value link comes from the Link property. It is wrapped with the two-argument
            // LinkedVariable constructor, unlike the setter exporters, which pass true.
            var valueVariable = HmiTextGadgetProperties.Link.Get(gadget);
            if(valueVariable != null)
            {
                m_ValueVariable = new LinkedVariable(HmiTextGadgetProperties.Link, valueVariable);
            }

            m_DisplayName = HmiTextGadgetProperties.DisplayNameLcd.Get(gadget);
            m_FormattingString = HmiTextGadgetProperties.FormattingString.Get(gadget);
            m_Unit = HmiTextGadgetProperties.Unit.Get(gadget);
            m_AutomatedSpaces = HmiTextGadgetProperties.AutomatedSpaces.Get(gadget);
        }

        //-------------------------------------------------------------------------------------------
        public override HmiData.MenuModel.LcdMenuGadget GetHmiData()
        {
            var gadget = new HmiData.MenuModel.Gadgets.AnalogIndicator();


            // An absent link leaves VariableReference null, but the gadget is still returned.
            if(m_ValueVariable != null)
            {
                gadget.VariableReference = m_ValueVariable.Uri;
            }
            else
            {
                gadget.VariableReference = null;
            }

            // Both the text and the format come out of one call, so the formatting string and unit
            // feed into both outputs. This differs from the single-text gadgets, which use a fixed
            // or empty format.
            ProcessTextWithFormat(m_DisplayName, m_FormattingString, m_Unit, m_AutomatedSpaces, out var text, out var format);
            gadget.Text = text;
            gadget.StringFormat = format;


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
