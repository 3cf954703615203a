/*
 * Builds one AnalogSetter menu gadget from a text menu entry. Alongside the value link and text
 * properties, it carries numeric Min, Max and Step limits. The constructor reads everything from
 * Gadget and replaces absent limits with 0.0. GetHmiData derives the text and format through
 * ProcessTextWithFormat and then copies the limits across unchanged. LinkedVariables exposes the
 * value link when it is set.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.HmiData.MenuModel.Gadgets;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Text.TextGadgetExport 
{
    //-----------------------------------------------------------------------------------
    public class AnalogSetterGadgetExporter : TextGadgetExporterBase, ILinkedVariables 
    {
        private LinkedVariable m_ValueVariable;
        private string         m_DisplayName;
        private string         m_FormattingString;
        private string         m_Unit;
        private bool           m_AutomatedSpaces;

        /// <summary>
        /// These three fields hold the limits after the null fallback, so they are never null when
        /// GetHmiData runs.
        /// </summary>
        private double m_Min;
        private double m_Max;
        private double m_Step;

        //-------------------------------------------------------------------------------
        public AnalogSetterGadgetExporter(HmiTextMenuEntry entry, ITextGadgetExportHandler exportHandler) : base(entry, exportHandler)
        {
            var gadget = Gadget;
            var valueVariable = HmiTextGadgetProperties.Link.Get(gadget);
            if(valueVariable != null)
            {
                // The value link is wrapped with true as the third argument, unlike the analog
                // indicator's two-argument form.
                m_ValueVariable = new LinkedVariable(HmiTextGadgetProperties.Link, valueVariable, true);
            }

            m_DisplayName = HmiTextGadgetProperties.DisplayNameLcd.Get(gadget);
            m_FormattingString = HmiTextGadgetProperties.FormattingString.Get(gadget);
            m_Unit = HmiTextGadgetProperties.Unit.Get(gadget);
            m_AutomatedSpaces = HmiTextGadgetProperties.AutomatedSpaces.Get(gadget);

            // Each limit falls back to 0.0 independently. For example, Min 10 with Max and Step
            // unset yields Min 10.0, Max 0.0 and Step 0.0; the code does not compare the three
            // values.
            m_Min = HmiTextGadgetProperties.Min.Get(gadget) ?? 0.0;
            m_Max = HmiTextGadgetProperties.Max.Get(gadget) ?? 0.0;
            m_Step = HmiTextGadgetProperties.Step.Get(gadget) ?? 0.0;
        }

        //-------------------------------------------------------------------------------------------
        public override HmiData.MenuModel.LcdMenuGadget GetHmiData()
        {
            var gadget = new HmiData.MenuModel.Gadgets.AnalogSetter();


            // A missing value link is written as a null VariableReference.
            if(m_ValueVariable != null)
            {
                gadget.VariableReference = m_ValueVariable.Uri;
            }
            else
            {
                gadget.VariableReference = null;
            }

            // Text and format are produced together from the display name, formatting string, unit
            // and automated-spaces flag.
            ProcessTextWithFormat(m_DisplayName, m_FormattingString, m_Unit, m_AutomatedSpaces, out var text, out var format);
            gadget.Text = text;
            gadget.StringFormat = format;
            gadget.Min = m_Min;
            gadget.Max = m_Max;
            gadget.Step = m_Step;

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
