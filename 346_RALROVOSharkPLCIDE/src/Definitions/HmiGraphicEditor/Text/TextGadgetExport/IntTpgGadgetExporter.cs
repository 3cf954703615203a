/*
 * Builds one TpgEnum menu gadget from a text menu entry whose value texts come from the state
 * mapping configured on the gadget. The constructor stores the display name, automated-spaces flag
 * and mapping. GetHmiData fills the output, value and default references from the inherited
 * variable collections, choosing in each the first entry whose OffsetData exists and IsCorrect. It
 * copies the exceptions link when set and converts the mapping with CreateStateMappings.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Text.TextGadgetExport 
{
    //-----------------------------------------------------------------------------------
    public class IntTpgGadgetExporter : TpgGadgetExporterBase 
    {
        private Definitions.LibraryModel.StateMappings m_StateMappings;
        private string m_DisplayName;
        private bool m_AutomatedSpaces;
        //-------------------------------------------------------------------------------
        public IntTpgGadgetExporter(HmiTextMenuEntry entry, ITextGadgetExportHandler exportHandler) : base(entry, exportHandler)
        {
            var gadget = Gadget;

            m_DisplayName = HmiTextGadgetProperties.DisplayNameLcd.Get(gadget);
            m_AutomatedSpaces = HmiTextGadgetProperties.AutomatedSpaces.Get(gadget);
            // The mapping is taken as configured, unlike the boolean Tpg exporter, which builds a
            // fixed two-entry one.
            m_StateMappings = HmiTextGadgetProperties.StatesMapping.Get(gadget);
        }

        //-------------------------------------------------------------------------------------------
        public override HmiData.MenuModel.LcdMenuGadget GetHmiData()
        {
            var gadget = new HmiData.MenuModel.Gadgets.TpgEnum();

            gadget.Text = ProcessSingleText(m_DisplayName, m_AutomatedSpaces);
            // The format string is fixed rather than produced by ProcessTextWithFormat.
            gadget.StringFormat = "%1s";
            // Presetting null keeps the reference null when the collection is null or no entry has
            // correct OffsetData.
            gadget.OutputVariableReference = null;

            if (m_OutVariable != null)
            {
                // Stops at the first entry with non-null, correct OffsetData. For example, with [X
                // whose IsCorrect is false, Y correct], Y's Uri is used.
                foreach (var outV in m_OutVariable)
                {
                    if (outV.OffsetData != null && outV.OffsetData.IsCorrect)
                    {
                        gadget.OutputVariableReference = outV.Uri;
                        break;
                    }
                }
            }

            // The value reference uses the same first-correct-entry rule as the output reference.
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

            // The exceptions link is single-valued, so it is copied on a null check alone, without
            // an OffsetData test.
            if (m_ExceptionsVariable != null)
            {
                gadget.ExceptionsVariableReference = m_ExceptionsVariable.Uri;
            }
            else
            {
                gadget.ExceptionsVariableReference = null;
            }

            // The default reference also falls back to null when no entry qualifies.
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

            // The stored mapping is converted on every call, so each export gets its own copy.
            gadget.ValueStateMappings = CreateStateMappings(m_StateMappings);

            return gadget;
        }
    }
}
