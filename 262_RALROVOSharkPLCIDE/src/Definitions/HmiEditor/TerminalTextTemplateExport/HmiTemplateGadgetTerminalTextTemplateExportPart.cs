/*
 * Exports a template gadget as terminal text the same way as a static text gadget, after checking
 * its assigned template. It emits AssignedTemplateDoesntExist when the Template reference is null,
 * lacks a target object, or points at a deleted item.
 */
using System.Text;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor.TerminalTextTemplateExport;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor.TerminalTextTemplateExport
{
    /// <summary>
    /// Class HmiTemplateGadgetTerminalTextTemplateExportPart.
    /// </summary>
    public class HmiTemplateGadgetTerminalTextTemplateExportPart : StaticTextGadgetTerminalTextTemplateExportPart
    {
        /// <summary>
        /// Processes the gadget.
        /// </summary>
        /// <param name="targetGadget">The target gadget.</param>
        /// <param name="parent">The parent.</param>
        /// <returns>System.Text.StringBuilder.</returns>
        public override StringBuilder ProcessGadget(IHmiTextGadget targetGadget, TerminalTextTemplateExporter parent)
        {
            var template = HmiTextGadgetProperties.Template.Get(targetGadget);

            // The error is only reported; processing falls through to the base either way, and
            // short-circuiting keeps Target from being read on a null reference.
            if (template == null || template.TargetObject == null || template.Target.IsDeleted)
            {
                parent.EmitError(HmiTextTemplateExportErrors.AssignedTemplateDoesntExist);
            }

            return base.ProcessGadget(targetGadget, parent);
        }
    }
}
