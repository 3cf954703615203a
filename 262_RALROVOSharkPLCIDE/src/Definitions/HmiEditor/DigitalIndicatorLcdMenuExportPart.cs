/*
 * Turns a digital-indicator gadget into a "digitalIndicator" XML element. It writes the link, a
 * format string made of the escaped display name plus a "%1s" placeholder, and the value-state
 * mappings taken from the gadget's StatesMapping property.
 */
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using System;
using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    public class DigitalIndicatorLcdMenuExportPart : LinkedGadgetExporterPartBase
    {
        public override XElement ProcessGadget(IHmiTextGadget targetGadget, HmiTextTemplateLcdMenuExporter parent)
        {
            var rootNode = CreateRootNode("digitalIndicator");

            Write_Link(targetGadget, rootNode, parent, HmiTextGadgetProperties.Link);
           
            // Percent signs are doubled so only the appended "%1s" acts as a placeholder. A name
            // "Pump" with AutomatedSpaces gives "Pump %1s".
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
