/*
 * Builds one TpgEnum menu gadget for a boolean value, with fixed text for the false and true
 * states. The constructor turns the gadget's FalseText and TrueText into a two-entry value
 * mapping. GetHmiData fills the output, value and default references by taking, from each
 * inherited variable collection, the first entry whose OffsetData is present and IsCorrect. The
 * exceptions reference and the mapping are copied directly.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Text.TextGadgetExport 
{
    //-----------------------------------------------------------------------------------
    public class BoolTpgGadgetExporter : TpgGadgetExporterBase, ILinkedVariables
    {
        /// <summary>
        /// The fixed two-state mapping is built once in the constructor and converted again on
        /// every GetHmiData call.
        /// </summary>
        private Definitions.LibraryModel.StateMappings m_StateMappings;
        private string m_DisplayName;

        private bool m_AutomatedSpaces;

        //-------------------------------------------------------------------------------
        public BoolTpgGadgetExporter(HmiTextMenuEntry entry, ITextGadgetExportHandler exportHandler) : base(entry, exportHandler)
        {
            var gadget = Gadget;

            var trueText = HmiTextGadgetProperties.TrueText.Get(gadget);
            var falseText = HmiTextGadgetProperties.FalseText.Get(gadget);

            // Value 0 maps to FalseText and value 1 to TrueText. Any other value has no entry in
            // this mapping.
            m_StateMappings = new Definitions.LibraryModel.StateMappings(Definitions.LibraryModel.StateMappingType.Value, new Definitions.LibraryModel.StateMapping[]
            {
                new Definitions.LibraryModel.StateMapping()
                {
                    MappingType = Definitions.LibraryModel.StateMappingType.Value,
                    Value = decimal.Zero,
                    Text = falseText,
                },
                new Definitions.LibraryModel.StateMapping()
                {
                    MappingType = Definitions.LibraryModel.StateMappingType.Value,
                    Value = decimal.One,
                    Text = trueText,
                },
            });

            m_DisplayName = HmiTextGadgetProperties.DisplayNameLcd.Get(gadget);
            m_AutomatedSpaces = HmiTextGadgetProperties.AutomatedSpaces.Get(gadget);
        }

        //-------------------------------------------------------------------------------------------
        public override HmiData.MenuModel.LcdMenuGadget GetHmiData()
        {
            // Each call returns a new TpgEnum.
            var gadget = new HmiData.MenuModel.Gadgets.TpgEnum();

            gadget.Text = ProcessSingleText(m_DisplayName, m_AutomatedSpaces);
            // The format string is fixed here instead of coming from ProcessTextWithFormat.
            gadget.StringFormat = "%1s";
            // Resetting the reference to null first means it stays null when the collection is
            // null, empty, or has no usable entry.
            gadget.OutputVariableReference = null;

            // Picks the first entry whose OffsetData is non-null and IsCorrect. For example, in [A
            // with null OffsetData, B with IsCorrect false, C correct, D correct], C is chosen and
            // D is never looked at.
            if (m_OutVariable != null)
            {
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

            // The exceptions variable is a single link, not a collection, so only a null check
            // applies and its OffsetData is not inspected.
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

            // Converts the two-state mapping built in the constructor into the menu model's form.
            gadget.ValueStateMappings = CreateStateMappings(m_StateMappings);

            return gadget;
        }
    }
}
