/*
 * Writes a text setter gadget as a textSetter XML element that holds its link and a formatString.
 * The formatString is built from the translated LCD name.
 */
using System.Xml.Linq;


namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor.Gadgets.One
{
    public class TextSetterLcdMenuExportPart : LinkedGadgetExporterPartBase
    {
        public override XElement ProcessGadget( IHmiTextGadget targetGadget, HmiTextTemplateLcdMenuExporter parent )
        {
            var result = CreateRootNode( "textSetter" );
            Write_Link( targetGadget, result, parent, RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiTextGadgetProperties.Link );

            // Each % is doubled so that a literal percent sign is not read as a placeholder: "50%"
            // becomes "50%%".
            string content = parent.GetLanguagedText( RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiTextGadgetProperties.DisplayNameLcd.Get( targetGadget ) ).Replace( "%", "%%" );
            if( RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiTextGadgetProperties.AutomatedSpaces.Get( targetGadget ) )
                content += " ";

            string formatContent = content;
            content = parent.NormalizeString( content );
            formatContent = parent.NormalizeString( formatContent );

            // The placeholder for the linked value is added after normalizing, so NormalizeString
            // never sees it; "Temp" with automated spaces gives "Temp %1s".
            formatContent += "%1s";
            Write_Text( result, "formatString", null, formatContent );

            return result;
        }
    }
}
