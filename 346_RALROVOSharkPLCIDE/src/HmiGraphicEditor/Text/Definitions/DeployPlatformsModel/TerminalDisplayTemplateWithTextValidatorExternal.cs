/*
 * Narrows the inherited terminal display template check so that a gadget must pass the base rule
 * and must not be a chart gadget to count as supported.
 */
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Text.Definitions.DeployPlatformsModel
{
    public class TerminalDisplayTemplateWithTextValidatorExternal : TerminalDisplayTemplateWithTextValidator
    {
        protected override bool IsSupportedGraphicalGadget(GadgetBase gadget)
        {
            return base.IsSupportedGraphicalGadget(gadget) && gadget.TypeId != HmiGraphicGadgetDefinitions.ChartGadget.TypeId;
        }
    }
}
