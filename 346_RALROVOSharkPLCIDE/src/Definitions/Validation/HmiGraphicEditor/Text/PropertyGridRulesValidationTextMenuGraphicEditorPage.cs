/*
 * Registers two property validators for TextMenuGraphicEditorPage through MEF exports, with the
 * metadata attribute tying each one to that page type. One checks the page's text template link,
 * and the other checks its associated PLC link. The template check compares the linked template's
 * type with the template type of the page's parent editor item. The PLC check reads the page's
 * TextTemplate property itself, so its result changes with that property. It only demands a device
 * link when a modal template sits on a status page.
 */
using System.ComponentModel.Composition;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Text;

namespace RALROVO.SharkPLC.IDE.Definitions.Validation.HmiGraphicEditor.Text
{
    internal static class PropertyGridRulesValidationTextMenuGraphicEditorPage
    {
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(TextMenuGraphicEditorPage))]
        private static readonly ValidatorImplementation<TemplateLinkBase> m_TextTemplateValidation = new ValidatorImplementation<TemplateLinkBase>(TextMenuGraphicEditorPageProperties.TextTemplateProperty, (target, value) =>
        {
            if (value == null)
            {
                return ValidationResult.CreateError(HmiTemplateValidationErrors.ValueEmptyOrMissing);
            }

            // A link can exist while its template is null or flagged deleted; both count as a
            // dangling reference with their own error.
            var template = value.Template;
            if (template == null || template.IsDeleted)
            {
                return ValidationResult.CreateError(HmiTemplateValidationErrors.AssignedTemplateDoesntExist);
            }

            // Only modal and status templates can pass; any other type skips the switch and
            // reaches the unsupported-value error at the end.
            switch (template.TemplateType)
            {
                case HmiTemplateType.Modal:
                case HmiTemplateType.Status:
                    // If the target is not a GraphicEditorPageBase or has no parent item, there is
                    // no parent type to compare, so either template type is accepted.
                    if (target is GraphicEditorPageBase graphicEditorPage)
                    {
                        var editorItem = graphicEditorPage.ParentItem;
                        if (editorItem != null)
                        {
                            // A status parent accepts status or modal templates, and a modal
                            // parent accepts only modal ones. For example, a modal template on a
                            // status page returns OK, while a status template on a modal page
                            // falls through to the break and gets the error.
                            var parentTemplateType = HmiGraphicTemplateItemProperties.TypeProperty.Get(editorItem);
                            if (parentTemplateType == HmiTemplateType.Status)
                            {
                                if (template.TemplateType == HmiTemplateType.Status || template.TemplateType == HmiTemplateType.Modal)
                                {
                                    return ValidationResult.OK;
                                }
                            }
                            if (parentTemplateType == HmiTemplateType.Modal && template.TemplateType == HmiTemplateType.Modal)
                            {
                                return ValidationResult.OK;
                            }
                        }
                        else
                        {
                            return ValidationResult.OK;
                        }
                    }
                    else
                    {
                        return ValidationResult.OK;
                    }
                    break;
            }

            // The error message uses the template's parent item name, which is null when the
            // template has no parent item.
            return HmiTemplateValidationErrors.CreateUnsupportedValueError(template.ParentItem?.GetName());
        }, hasCustomValidation: true);

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(TextMenuGraphicEditorPage))]
        private static readonly ValidatorImplementation<HmiLinkBase> m_AssociatedPlcValidation = new ValidatorImplementation<HmiLinkBase>(TextMenuGraphicEditorPageProperties.AssociatedPlcProperty, (target, value) =>
        {
            // Reads the TextTemplate property from the same page, so this validator's outcome
            // depends on that property as well as on its own value.
            var linkedTemplate = TextMenuGraphicEditorPageProperties.TextTemplateProperty.Get(target);

            if (linkedTemplate == null)
            {
                return ValidationResult.CreateError(HmiTemplateValidationErrors.MissingTemplateLink);
            }

            var template = linkedTemplate.Template;
            // A missing or deleted template is reported by the template validator, so this check
            // returns OK instead of adding a second error.
            if (template == null || template.IsDeleted)
            {
                return ValidationResult.OK;
            }

            // Only a modal template whose page parent is a status template requires a PLC link;
            // all other cases return OK before the value is checked, so a null value passes there.
            if (template.TemplateType != HmiTemplateType.Modal)
            {
                return ValidationResult.OK;
            }

            var isStatusTemplate = false;
            if (target is GraphicEditorPageBase graphicEditorPage)
            {
                var editorItem = graphicEditorPage.ParentItem;
                if (editorItem != null && HmiGraphicTemplateItemProperties.TypeProperty.Get(editorItem) == HmiTemplateType.Status)
                {
                    isStatusTemplate = true;
                }
            }

            if (!isStatusTemplate)
            {
                return ValidationResult.OK;
            }

            if (value == null)
            {
                return ValidationResult.CreateError(HmiTemplateValidationErrors.ValueEmptyOrMissing);
            }

            // A plain DeviceLink passes, but a DeviceLink that also implements IHmiChainLink, or
            // any other HmiLinkBase, is reported as unsupported.
            switch (value)
            {
                case DeviceLink _ when !(value is IHmiChainLink):
                    return ValidationResult.OK;

                default:
                    return HmiTemplateValidationErrors.CreateUnsupportedValueError(value);
            }
        }, hasCustomValidation: true);
    }
}
