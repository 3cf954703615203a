/*
 * Validates the page height, header-height fraction and page width of HMI graphic template items,
 * each validator exported through MEF for items of kind "hmi_graphic_template". Non-positive sizes
 * and fractions outside 0 to 1 are errors. Sizes below the template's minimal size before gadgets
 * move are warnings. The height and header validators both go through ValidatePageHeight, and each
 * reads the other property's stored value from the target, so a change to either one rechecks the
 * same combined condition.
 */
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.Validation.HmiGraphicEditor
{
    static class PropertyGridRulesValidationHmiGraphicTemplate
    {
        /// <summary>
        /// Subtracts the header height from the template's minimal height and warns when the page
        /// is below the result. Example: minimal 600, header 0.1 of a 500 page is 50, so the limit
        /// is 550 and 500 gives a warning showing 550. A target whose document is not a template
        /// yields OK.
        /// </summary>
        private static ValidationResult ValidatePageHeight(int pageHeight, double headerHeight, object target)
        {
            HmiGraphicTemplate template = target.GetDocument() as HmiGraphicTemplate;
            if (template != null)
            {
                double minimalHeightBeforeMove = template.GetMinimalHeightBeforeMove() - headerHeight;
                if (pageHeight < minimalHeightBeforeMove)
                {
                    return ValidationResult.CreateWarning(GT._("Page height is lower than the minimal height {0} before move/resize of gadgets").Format(minimalHeightBeforeMove));
                }
            }
            return ValidationResult.OK;
        }

        #region CompositionContracts
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(Item), "hmi_graphic_template", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        #endregion
        private static readonly ValidatorImplementation<int> m_TemplateHeight = new ValidatorImplementation<int>(
            HmiGraphicTemplateItemProperties.PageHeight,
            (target, value) =>
            {
                // Zero and negative heights are rejected as errors before the template is looked
                // up.
                if (value <= 0)
                {
                    return ValidationResult.CreateError(GT._("Height cannot be lower or equal to 0"));
                }

                // HeaderHeightPctProperty is scaled by the new page height to give the header height
                // here, as the header-height validator does with pageHeight * value.
                double headerHeight = value * HmiGraphicTemplateItemProperties.HeaderHeightPctProperty.Get(target);
                return ValidatePageHeight(value, headerHeight, target);
            },
            coerceOnInvalid: true);

        #region CompositionContracts
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(Item), "hmi_graphic_template", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        #endregion
        private static readonly ValidatorImplementation<double> m_TemplateHeaderHeight = new ValidatorImplementation<double>(
            HmiGraphicTemplateItemProperties.HeaderHeightPctProperty,
            (target, value) =>
            {
                // Both ends are inclusive, so 1 means a header as tall as the page.
                if (value < 0 || value > 1)
                {
                    return ValidationResult.CreateError(GT._("Header Height multiplier must be between 0 and 1"));
                }

                // Uses the stored page height with the candidate fraction. Example: page 400,
                // fraction 0.25 gives a header of 100.
                int pageHeight = HmiGraphicTemplateItemProperties.PageHeight.Get(target);
                return ValidatePageHeight(pageHeight, pageHeight * value, target);
            },
            coerceOnInvalid: true);

        #region CompositionContracts
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(Item), "hmi_graphic_template", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        #endregion
        private static readonly ValidatorImplementation<int> m_TemplateWidth = new ValidatorImplementation<int>(
            HmiGraphicTemplateItemProperties.PageWidth,
            (target, value) =>
            {
                // Width follows the height rules but has no header term.
                if (value <= 0)
                {
                    return ValidationResult.CreateError(GT._("Width cannot be lower or equal to 0"));
                }

                var template = target.GetDocument() as HmiGraphicTemplate;
                if (template != null)
                {
                    // Falling below the minimal width is reported as a warning, not an error.
                    var minimalWidthBeforeMove = template.GetMinimalWidthBeforeMove();
                    if (value < minimalWidthBeforeMove)
                    {
                        return ValidationResult.CreateWarning(GT._("Given width is lower than the minimal width {0} before move/resize of gadgets").Format(minimalWidthBeforeMove));
                    }
                }
                return ValidationResult.OK;
            },
            coerceOnInvalid: true);
    }
}
