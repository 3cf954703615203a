/*
 * Turns a digital-setter gadget into a "digitalSetter" XML element. It writes the link, a format
 * string of the escaped, normalised display name followed by a "%1s" placeholder, and the
 * value-state mappings read from the gadget's StatesMapping property.
 */
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using System;
using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    public class DigitalSetterLcdMenuExportPart : LinkedGadgetExporterPartBase
    {
        public override XElement ProcessGadget(IHmiTextGadget targetGadget, HmiTextTemplateLcdMenuExporter parent)
        {
            var rootNode = CreateRootNode("digitalSetter");


            Write_Link(targetGadget, rootNode, parent, HmiTextGadgetProperties.Link);

            // Doubling percent signs keeps a literal "%" in the name from being read as a
            // directive. Normalisation runs before "%1s" is appended, so the placeholder stays
            // unchanged.
            string displayName = parent.GetLanguagedText(HmiTextGadgetProperties.DisplayNameLcd.Get(targetGadget)).Replace("%", "%%");
            if (HmiTextGadgetProperties.AutomatedSpaces.Get(targetGadget))
            {
                displayName = displayName + " ";
            }
            string normalString = displayName;

            displayName = parent.NormalizeString(displayName);
            normalString = parent.NormalizeString(normalString);

            normalString = normalString + "%1s";
            displayName = displayName + "#";

            //we write a statetext
            Write_Text(rootNode, "formatString", null, normalString, null, false);

            Write_ValueStatesMapping(rootNode, "valueStateMappings", targetGadget, parent, HmiTextGadgetProperties.StatesMapping);
            
            return rootNode;
        }
    }
}
