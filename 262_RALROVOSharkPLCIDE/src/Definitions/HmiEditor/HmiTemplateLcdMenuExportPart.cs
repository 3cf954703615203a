/*
 * Exports a template gadget to the LCD menu XML the same way as a static text gadget, after
 * checking its assigned template. It reads the Template property and emits
 * AssignedTemplateDoesntExist when the reference is null, has no target object, or points at a
 * deleted item.
 */
using System.Xml.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor.TerminalTextTemplateExport;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    /// <summary>
    /// Class HmiTemplateLcdMenuExportPart.
    /// </summary>
    public class HmiTemplateLcdMenuExportPart : StaticTextLcdMenuExportPart
    {
        /// <summary>
        /// Processes the gadget.
        /// </summary>
        /// <param name="targetGadget">The target gadget.</param>
        /// <param name="parent">The parent.</param>
        /// <returns>XElement.</returns>
        public override XElement ProcessGadget(IHmiTextGadget targetGadget, HmiTextTemplateLcdMenuExporter parent)
        {
            var template = HmiTextGadgetProperties.Template.Get(targetGadget);

            // Short-circuiting means Target is read only once template and TargetObject are
            // non-null. Emitting the error does not stop the export, because the base still builds
            // the element.
            if (template == null || template.TargetObject == null || template.Target.IsDeleted)
            {
                parent.EmitError(HmiTextTemplateExportErrors.AssignedTemplateDoesntExist);
            }

            return base.ProcessGadget(targetGadget, parent);
        }
    }
}
