/*
 * Keeps the base terminal display template rule for supported gadgets and also rejects chart
 * gadgets, so a template containing a chart is treated as unsupported here.
 */
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Text.Definitions.DeployPlatformsModel
{
    public class TerminalDisplayTemplateWithTextValidatorHT200 : TerminalDisplayTemplateWithTextValidator
    {
        protected override bool IsSupportedGraphicalGadget(GadgetBase gadget)
        {
            return base.IsSupportedGraphicalGadget(gadget) && gadget.TypeId != HmiGraphicGadgetDefinitions.ChartGadget.TypeId;
        }
    }
}
