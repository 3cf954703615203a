/*
 * Builds one TpgReal menu gadget from a text menu entry. It combines formatted text with Min, Max
 * and Step limits. The constructor stores the display, format, unit and spacing inputs, replacing
 * absent limits with 0.0. GetHmiData derives text and format through ProcessTextWithFormat. It
 * then picks the output, value and default references as the first entry with correct OffsetData
 * in each inherited collection, copies the exceptions link, and copies the limits.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Text.TextGadgetExport 
{
    //-----------------------------------------------------------------------------------
    public class RealTpgGadgetExporter : TpgGadgetExporterBase 
    {
        private string m_DisplayName;
        private string m_FormattingString;
        private string m_Unit;

        private bool m_AutomatedSpaces;

        /// <summary>
        /// The limits are stored after the null fallback, so they are never null when GetHmiData
        /// runs.
        /// </summary>
        private double m_Min;
        private double m_Max;
        private double m_Step;

        //-------------------------------------------------------------------------------
        public RealTpgGadgetExporter(HmiTextMenuEntry entry, ITextGadgetExportHandler exportHandler) : base(entry, exportHandler)
        {
            var gadget = Gadget;
            m_DisplayName = HmiTextGadgetProperties.DisplayNameLcd.Get(gadget);
            m_FormattingString = HmiTextGadgetProperties.FormattingString.Get(gadget);
            m_Unit = HmiTextGadgetProperties.Unit.Get(gadget);
            m_AutomatedSpaces = HmiTextGadgetProperties.AutomatedSpaces.Get(gadget);

            // Each absent limit becomes 0.0 on its own. For example, with only Step set to 0.5,
            // the result is Min 0.0, Max 0.0 and Step 0.5.
            m_Min = HmiTextGadgetProperties.Min.Get(gadget) ?? 0.0;
            m_Max = HmiTextGadgetProperties.Max.Get(gadget) ?? 0.0;
            m_Step = HmiTextGadgetProperties.Step.Get(gadget) ?? 0.0;
        }

        
        //-------------------------------------------------------------------------------------------
        public override HmiData.MenuModel.LcdMenuGadget GetHmiData()
        {
            var gadget = new HmiData.MenuModel.Gadgets.TpgReal();

            // Unlike the enum Tpg exporters, the format comes from the formatting string and unit,
            // not a fixed value.
            ProcessTextWithFormat(m_DisplayName, m_FormattingString, m_Unit, m_AutomatedSpaces, out var text, out var format);
            gadget.Text = text;
            gadget.StringFormat = format;
            // Presetting null means the reference stays null when the collection is null, empty,
            // or has no entry with correct OffsetData.
            gadget.OutputVariableReference = null;

            if (m_OutVariable != null)
            {
                // Takes the Uri of the first entry whose OffsetData is non-null and IsCorrect and
                // ignores later entries, even correct ones.
                foreach (var outV in m_OutVariable)
                {
                    if (outV.OffsetData != null && outV.OffsetData.IsCorrect)
                    {
                        gadget.OutputVariableReference = outV.Uri;
                        break;
                    }
                }
            }

            // The value reference follows the same first-correct-entry rule as the output
            // reference.
            gadget.ValueVariableReference = null;

            if (m_TpgValueVariable != null)
            {
                foreach (var valueV in m_TpgValueVariable)
                {
                    if (valueV.OffsetData != null && valueV.OffsetData.IsCorrect)
                    {
                        gadget.ValueVariableReference = valueV.Uri;
                        break;
                    }
                }
            }

            // The exceptions link is single-valued and copied on a null check alone.
            if (m_ExceptionsVariable != null)
            {
                gadget.ExceptionsVariableReference = m_ExceptionsVariable.Uri;
            }
            else
            {
                gadget.ExceptionsVariableReference = null;
            }

            // The default reference also takes the first entry with correct OffsetData, or stays
            // null.
            gadget.DefaultVariableReference = null;
            if (m_DefaultValueVariable != null)
            {
                foreach (var defaultV in m_DefaultValueVariable)
                {
                    if (defaultV.OffsetData != null && defaultV.OffsetData.IsCorrect)
                    {
                        gadget.DefaultVariableReference = defaultV.Uri;
                        break;
                    }
                }
            }

            // The limits are copied exactly as stored, with no check of their order or of Step
            // against the range.
            gadget.Min = m_Min;
            gadget.Max = m_Max;
            gadget.Step = m_Step;

            return gadget;
        }
    }
}
