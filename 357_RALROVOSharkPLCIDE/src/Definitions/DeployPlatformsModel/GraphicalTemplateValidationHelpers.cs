/*
 * Validates HMI graphic-editor templates against the target controller's capability table and
 * reports each finding through an IValidationResultEmitter. The template-level, page-level and
 * offset-data checks are lazy iterators, so they produce results only while they are enumerated,
 * and each enumeration runs them again. GraphicalPagesDataModelValidationImplementation and
 * GraphicalPagesExportModelValidationImplementation walk every page and gadget, feed them through
 * these checks and pass each result to EmitPageValidationResult or EmitGadgetValidationResult.
 * Those two routines mark the gadget and allocate error ids before forwarding the result to the
 * emitter. BuildValidatorAttachment mirrors a validator instance's live results into an observable
 * dictionary.
 */
using RALROVO.Core.Gettext;
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using GadgetBase = RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetBase;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    public static class GraphicalTemplateValidationHelpers
    {
        #region Basic graphic editor validation
        // ******************************************************************
        public static IEnumerable<ValidationResult> CommonGraphicalTemplateValidation(Item targetDevice,
                                                                                     ControllerHwCapabilities caps,
                                                                                     DeployPlatformRegistration platform,
                                                                                     IGraphicEditorPageView[] registeredPages)
        {
            // Every capability looked up below is named by this platform key plus a suffix. For
            // example, a key K gives "K.available" and "K.pagecount".
            var platformCapKey = DeployPlatformsManager.Current.GetCapsKey(platform.Platform, DeployPlatformsHmiGraphicEditor.DisplayPlatform);
            // A missing capability falls back to 0, so a device that does not declare ".available"
            // at all is treated as having no HMI support.
            var availableProperty = caps.TryGetValue<Int32>("{0}.available"._Format(platformCapKey), 0);
            var supportsHmi = availableProperty == 1;
            var maxPages = caps.TryGetValue<Int32>("{0}.pagecount"._Format(platformCapKey), 0);

            if (!supportsHmi)
            {
                // This does not end the sequence, so the page-count checks below still run and can
                // add more results after this error.
                yield return ValidationResult.CreateError(HmiTemplateValidationErrors.NoHmiSupportFromDevice._Format(platform.Platform.Name));
            }

            // A page count of 0, whether declared or missing, means no limit is enforced.
            if (maxPages != 0)
            {
                // Worked example: with 10 registered pages and a pagecount of 8, TooManyPages is
                // formatted with 10 and 8.
                if (registeredPages.Length > maxPages)
                {
                    // The device's IgnorePageLimit property only lowers the severity from error to
                    // warning; the result is still reported.
                    var ignorePageLimit = GraphicProperties.IgnorePageLimitProperty.Get(targetDevice);
                    var errorString = HmiGraphicEditor.HmiGraphicTemplateExportErrors.TooManyPages._Format(registeredPages.Length, maxPages);

                    if (ignorePageLimit)
                    {
                        yield return ValidationResult.CreateWarning(errorString);
                    }
                    else
                    {
                        yield return ValidationResult.CreateError(errorString);
                    }
                }
            }

            // An empty page array yields only a warning, so a template with no usable pages is not
            // blocked by this check alone.
            if (registeredPages.Length == 0)
            {
                yield return ValidationResult.CreateWarning(HmiGraphicEditor.HmiGraphicTemplateExportErrors.NoVisibleOrValidPages);
            }
        }
        // ******************************************************************
        public static IEnumerable<ValidationResult> CommonGraphicEditorPageValidation(IGraphicEditorGraphicPageView pageView,
                                                                                     Item targetDevice,
                                                                                     ControllerHwCapabilities caps,
                                                                                     DeployPlatformRegistration platform)
        {
            var platformCapKey = DeployPlatformsManager.Current.GetCapsKey(platform.Platform, DeployPlatformsHmiGraphicEditor.DisplayPlatform);
            // As with the page limit, 0 (missing or declared) disables the per-page gadget check.
            var gadgetCount = caps.TryGetValue<Int32>("{0}.gadgetsperpage"._Format(platformCapKey), 0);
            int totalGadgetCount = pageView.AllGadgets.Count();
            int backgroundGadgetCount = pageView.BackgroundElements.Count;
            // Background elements are counted in AllGadgets but are not charged against the limit.
            // For example, 12 gadgets with 2 background elements give 10 on the page, which
            // exceeds a limit of 8.
            int gadgetCountOnPage = totalGadgetCount - backgroundGadgetCount;

            if (gadgetCount != 0)
            {
                if (gadgetCountOnPage > gadgetCount)
                {
                    // The IgnoreGadgetLimit property on the device turns the over-limit error into
                    // a warning, just as the page limit does above.
                    var ignoreGadgetLimit = GraphicProperties.IgnoreGadgetLimitProperty.Get(targetDevice);
                    var errorString = HmiGraphicEditor.HmiGraphicTemplateExportErrors.TooManyGadgets._Format(pageView.Title, gadgetCountOnPage, gadgetCount);

                    if (ignoreGadgetLimit)
                    {
                        yield return ValidationResult.CreateWarning(errorString);
                    }
                    else
                    {
                        yield return ValidationResult.CreateError(errorString);
                    }
                }
            }
        }
        // ******************************************************************
        public static IEnumerable<Tuple<PropertyDefinitionBase, ValidationResult>> GadgetOffsetDataValidation(IGraphicGadgetView gadgetView,
                                                                                                              Item targetDevice,
                                                                                                              DeployPlatformRegistration platform)
        {
            // Only gadgets that expose linked variables carry offset data, so for every other
            // gadget the sequence is empty.
            if (gadgetView is ILinkedVariables linkedVariablesGadget)
            {
                var gadget = gadgetView.WrappedItem;
                // Validators are restricted to the OffsetDataTarget group and then grouped by the
                // property they check, so each property's linked variables are filtered only once.
                var validators = ValidationManager.Current.GetPropertyValidatorsForTarget(gadget, new[] { "RALROVO.SharkPLC.IDE.Definitions.Validation.HmiGraphicEditor.OffsetDataTarget" }).GroupBy(v => v.PropertyBase);

                foreach (var validatorGroup in validators)
                {
                    var prop = validatorGroup.Key;
                    // This is a deferred query, so it is evaluated again whenever a validator
                    // enumerates it.
                    var linkedValues = linkedVariablesGadget.LinkedVariables.Where(v => prop.Equals(v.Property));
                    // This is null when the property has no linked variable. Single-value
                    // validators then receive null and must handle that case themselves.
                    var firstLinkedValue = linkedValues.FirstOrDefault();

                    foreach (var validator in validatorGroup)
                    {
                        ValidationResult validationResult;

                        // The validator's declared ValueType chooses what it receives: validators
                        // typed as IEnumerable<LinkedVariable> get every variable linked to the
                        // property, and all others get only the first one.
                        if (validator.ValueType.Equals(typeof(IEnumerable<LinkedVariable>)))
                        {
                            validationResult = validator.Validate(gadget, linkedValues, platform, targetDevice);
                        }
                        else
                        {
                            validationResult = validator.Validate(gadget, firstLinkedValue, platform, targetDevice);
                        }

                        // Each result is paired with its property so the caller can attach it to
                        // that property when emitting.
                        yield return Tuple.Create(prop, validationResult);
                    }
                }
            }
        }
        #endregion // Basic graphic editor validation
        // ******************************************************************
        #region Validator attachment helper
        public static IDisposable BuildValidatorAttachment(GraphicalTemplateValidatorInstanceBase validatorInstance,
                                                           ObservableDictionary<String,ValidationResult> validationDictionary)
        {
            // The subscription is created before the current results are copied. That way, results
            // raised while the copy is running are not missed, and a later update simply
            // overwrites its key.
            var resultsSubscription = validatorInstance.CreateResultsSubscription(
                (key, validationResult) => validationDictionary[key] = validationResult
            );

            foreach (var kvp in validatorInstance.ValidationResults)
            {
                // The indexer is used rather than Add, so keys already in the dictionary are
                // replaced instead of causing a duplicate-key failure.
                validationDictionary[kvp.Key] = kvp.Value;
            }

            // The caller owns the returned object. It is built from both the subscription and the
            // validator instance, so disposing it is meant to end the mirroring and release the
            // validator together.
            return new[] { resultsSubscription, validatorInstance }.ToDisposable();
        }
        #endregion // Validator attachment helper
        // ******************************************************************
        #region Validators
        // ******************************************************************
        public static void GraphicalPagesDataModelValidationImplementation(IValidationResultEmitter output,
                                                                           Item targetDevice,
                                                                           DeployPlatformRegistration platform,
                                                                           IGraphicEditorPageView[] pages,
                                                                           ControllerHwCapabilities caps)
        {
            foreach (var iPage in pages)
            {
                if (iPage is IGraphicEditorGraphicPageView page)
                {
                    var pageBase = iPage.WrappedItem;

                    // validate all properties of page wrapped item
                    foreach (var dataItem in pageBase.CommonPropertyValidation(platform, targetDevice, ValidationResult.Levels.Info, new[] { "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup" }))
                    {
                        EmitPageValidationResult(output, pageBase, dataItem.Item2, dataItem.Item1);
                    }

                    // Common page validators
                    foreach (var validationResult in CommonGraphicEditorPageValidation(page, targetDevice, caps, platform))
                    {
                        EmitPageValidationResult(output, pageBase, validationResult);
                    }

                    // AllGadgets includes background elements, so they get property validation
                    // here even though the gadget-count limit ignores them.
                    foreach (var gadget in page.AllGadgets)
                    {
                        var gadgetBase = gadget.WrappedItem;

                        // validate all properties of gadget wrapped item
                        foreach (var dataItem in gadgetBase.CommonPropertyValidation(platform, targetDevice, ValidationResult.Levels.Info, new[] { "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup" }))
                        {
                            EmitGadgetValidationResult(output, gadgetBase, dataItem.Item2, dataItem.Item1);
                        }
                    }
                }
                else // unsupported page type?
                {
                    // Any page view that is not a graphic page gets one warning, and none of its
                    // content is inspected.
                    EmitPageValidationResult(output, iPage.WrappedItem, ValidationResult.CreateWarning(GraphicalTemplateValidationErrors.UnsupportedTypeOfPage));
                }
            }
        }
        // ******************************************************************
        public static void GraphicalPagesExportModelValidationImplementation(IValidationResultEmitter output,
                                                                             Item targetDevice,
                                                                             DeployPlatformRegistration platform,
                                                                             IGraphicEditorPageView[] pages)
        {
            // Unlike the data-model pass, page views that are not graphic pages are skipped
            // without any result here.
            foreach (var iPage in pages)
            {
                if (iPage is IGraphicEditorGraphicPageView page)
                {
                    foreach (var gadget in page.AllGadgets)
                    {
                        var gadgetBase = gadget.WrappedItem;

                        // Only the offset-data validators run in this pass; property validation of
                        // the default group is left to the data-model pass.
                        foreach (var dataItem in GadgetOffsetDataValidation(gadget, targetDevice, platform))
                        {
                            EmitGadgetValidationResult(output, gadgetBase, dataItem.Item2, dataItem.Item1);
                        }
                    }
                }
            }
        }
        // ******************************************************************
        #endregion // Validators
        // ******************************************************************
        #region Validation post helpers
        public static void EmitGadgetValidationResult(IValidationResultEmitter output,
                                                      GadgetBase gadget,
                                                      ValidationResult validationResult,
                                                      PropertyDefinitionBase property = null)
        {
            // A null result is ignored, so callers can pass validator output straight through
            // without checking it first.
            if (validationResult == null)
            {
                return;
            }

            // -1 stays as the id whenever no gadget is given or the result is below Warning, for
            // example at Info level.
            var errorId     = -1;
            var pageErrorId = -1;

            if (gadget != null) // EDC-4435: Condition this to when the gadget is != null / EDC-4967
            {
                // Levels are compared by order. Error or above sets HasError, and Warning up to
                // Error sets HasWarning, so a single result sets only one of the two flags.
                if (validationResult.Level >= ValidationResult.Levels.Error)
                {
                    gadget.HasError = true;
                    // The error ids for the gadget and its parent page are requested only for
                    // warnings and errors, so Info results leave the gadget without an id.
                    errorId         = gadget.GetCreateErrorId();
                    // This assumes every gadget that reaches here has a ParentPage.
                    pageErrorId     = gadget.ParentPage.GetCreateErrorId();
                }
                else if (validationResult.Level >= ValidationResult.Levels.Warning)
                {
                    gadget.HasWarning = true;
                    errorId           = gadget.GetCreateErrorId();
                    pageErrorId       = gadget.ParentPage.GetCreateErrorId();
                }
            }

            output.EmitValidationResult(validationResult, errorId: errorId, pageId: pageErrorId, property: property);
        }
        // ******************************************************************
        public static void EmitPageValidationResult(IValidationResultEmitter output,
            GraphicEditorPageBase page,
            ValidationResult validationResult,
            PropertyDefinitionBase property = null)
        {
            if (validationResult == null)
            {
                return;
            }

            var errorId = -1;

            // Pages get an id for warnings and errors, but unlike gadgets no HasError or
            // HasWarning flag is set on them.
            if (validationResult.Level >= ValidationResult.Levels.Warning)
            {
                if(page != null)
                    errorId = page.GetCreateErrorId();
            }

            // The page id goes through the pageId argument, and errorId is left at its default.
            output.EmitValidationResult(validationResult, pageId: errorId, property: property);
        }
        // ******************************************************************
        // ******************************************************************
        /// <summary>
        /// Reports a gadget's or page's result as the emitter reports any other; no emitter carries the
        /// gadget and page error ids, so they are not passed on.
        /// </summary>
        public static void EmitValidationResult(this IValidationResultEmitter output,
            ValidationResult validationResult,
            int errorId = -1,
            int pageId = -1,
            PropertyDefinitionBase property = null)
        {
            // errorId and pageId are accepted but not used; only the result and the property reach
            // the emitter.
            output.EmitValidationResult(validationResult, property: property);
        }
        #endregion // Validation post helpers
        #region Security validator tags
        /// <summary>
        /// Each setter pairs a command with true: the graphical-template ignore command plus the
        /// command that opens the user rights editor.
        /// </summary>
        public readonly static FactoryPrototypeSetter[] UserRightsValidatorTags = new[]
        {
            new FactoryPrototypeSetter(BaseCommandsImplHmiGraphicEditor.IgnoreGraphicalTemplate, true),
            new FactoryPrototypeSetter(BaseCommandsImplHmiBase.OpenUserRightsEditor, true),
        };
        // ******************************************************************
        public static FactoryPrototypeSetter[] GroupsEditorValidatorTags = new[]
        {
            new FactoryPrototypeSetter(BaseCommandsImplHmiGraphicEditor.IgnoreGraphicalTemplate, true),
            new FactoryPrototypeSetter(BaseCommandsImplHmiBase.OpenGroupsEditor, true),
        };
        #endregion // Security validator tags
    }
}
