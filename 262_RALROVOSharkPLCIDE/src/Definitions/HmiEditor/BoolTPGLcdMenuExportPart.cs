/*
 * Turns a boolean gadget into a "tpgEnum" XML element. It writes the link, a text with a single
 * "%1s" placeholder after the display name, and a value-state mapping. The mapping is built here
 * from TrueText and FalseText rather than read from the gadget's StatesMapping property, which
 * gives 1 the true text and 0 the false text.
 */
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using System;
using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    public class BoolTPGLcdMenuExportPart : TpgLcdMenuExportPartBase
    {
        public override XElement ProcessGadget(IHmiTextGadget targetGadget, HmiTextTemplateLcdMenuExporter parent)
        {          
            var rootNode = CreateRootNode("tpgEnum");
            Write_Link(targetGadget, rootNode, parent, HmiTextGadgetProperties.Link);
          
            var trueText = HmiTextGadgetProperties.TrueText.Get(targetGadget) ?? string.Empty;
            var falseText = HmiTextGadgetProperties.FalseText.Get(targetGadget) ?? string.Empty;
            // Missing true or false texts become empty strings, so the mapping always has exactly
            // two entries.
            var statesMapping = new StateMappings(StateMappingType.Value, new[]
                {
                    new StateMapping()
                    {
                        MappingType = StateMappingType.Value, Value = 1, Text = trueText                        
                    },
                    new StateMapping()
                    {
                        MappingType = StateMappingType.Value, Value = 0, Text = falseText                        
                    }
                });
            
            // Each percent sign is doubled so that a literal "%" in the name is not taken as a
            // format directive next to the "%1s" placeholder. With AutomatedSpaces set, "Load %"
            // ends up as "Load %% %1s".
            string displayName = parent.GetLanguagedText(HmiTextGadgetProperties.DisplayNameLcd.Get(targetGadget)).Replace("%", "%%");
            if(HmiTextGadgetProperties.AutomatedSpaces.Get(targetGadget))
            {
                displayName = displayName + " ";
            }
            string normalString = displayName;

            displayName = parent.NormalizeString(displayName);
            normalString = parent.NormalizeString(normalString);

            // The placeholder is appended after normalisation, so NormalizeString never sees it.
            normalString = normalString + "%1s";
            displayName = displayName + "#";

            //we write a statetext
            Write_Text(rootNode, "text", null, normalString, null, false);

            Write_ValueStatesMapping(rootNode, "valueStateMappings", parent, statesMapping);
          
            return rootNode;
        }
    }
}
