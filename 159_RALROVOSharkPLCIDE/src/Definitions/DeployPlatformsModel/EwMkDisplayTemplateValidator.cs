/*
 * Checks an HMI graphic template against a display target device and reports errors and warnings
 * through a validation result emitter. Limits come from the device's hardware capability values,
 * looked up under a key prefix that the deploy platform manager derives for the display platform.
 * Both entry points lead to ValidateDataModelInternal. One takes export parameters, which also
 * serve as the emitter; the other takes an open template editor and builds its own emitter.
 * ValidateDataModelInternal collects the visible pages and runs template-wide checks first. It
 * then runs per-page checks and, last, per-gadget checks. AttachToEditor instead connects an
 * editor to a shared result dictionary through a validator instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;
using OceanicEwMkGraphicGadgetDefinitions = RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK.Oceanic.EwMkGraphicGadgetDefinitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    /// <summary>
    /// Validator for the EwMk display platform; the declarations file creates one instance of it.
    /// </summary>
    public class EwMkDisplayTemplateValidator : IDeployPlatformValidator
    {
        /// <summary>
        /// Shared zero-length array returned by both category properties, so neither allocates on
        /// each access.
        /// </summary>
        private static readonly string[] m_Empty = new string[0];

        /// <summary>
        /// TypeIds of every gadget this platform accepts, taken from both the default and the
        /// Oceanic definition sets; a TypeId listed in both sets is stored once. A gadget whose
        /// TypeId is missing here gets a warning, but its property checks still run.
        /// </summary>
        private static readonly HashSet<string> m_SupportedGadgets = new IHmiGraphicGadgetDefinition[]
        {
            EwMkGraphicGadgetDefinitions.AutoModeIndicator,
            EwMkGraphicGadgetDefinitions.LinkButton,
            EwMkGraphicGadgetDefinitions.Button,
            EwMkGraphicGadgetDefinitions.BarDigitalSetter,
            EwMkGraphicGadgetDefinitions.CircleDigitalSetter,
            EwMkGraphicGadgetDefinitions.AnalogClock11,
            EwMkGraphicGadgetDefinitions.AnalogClock16,
            EwMkGraphicGadgetDefinitions.DigitalClock12h,
            EwMkGraphicGadgetDefinitions.DigitalClock24h,
            EwMkGraphicGadgetDefinitions.Date,
            EwMkGraphicGadgetDefinitions.VerticalAnalogSetter,
            EwMkGraphicGadgetDefinitions.HorizontalAnalogSetter,
            EwMkGraphicGadgetDefinitions.VerticalDigitalSetter,
            EwMkGraphicGadgetDefinitions.HorizontalDigitalSetter,
            EwMkGraphicGadgetDefinitions.TemperatureSetter,
            EwMkGraphicGadgetDefinitions.RoomTemperatureIndicator,
            EwMkGraphicGadgetDefinitions.IconStatic,
            EwMkGraphicGadgetDefinitions.IconDynamic,
            EwMkGraphicGadgetDefinitions.VerticalText,
            EwMkGraphicGadgetDefinitions.HorizontalText,
            EwMkGraphicGadgetDefinitions.VerticalTextIndicator,
            EwMkGraphicGadgetDefinitions.HorizontalTextIndicator,
            EwMkGraphicGadgetDefinitions.Timer,
            EwMkGraphicGadgetDefinitions.ValueBlock4,
            EwMkGraphicGadgetDefinitions.ValueBlock3,
            EwMkGraphicGadgetDefinitions.ValueBlock2,
            EwMkGraphicGadgetDefinitions.ValueBlock1,
            EwMkGraphicGadgetDefinitions.Graph,
            EwMkGraphicGadgetDefinitions.SchedulerInt,
            EwMkGraphicGadgetDefinitions.SchedulerBool,
            EwMkGraphicGadgetDefinitions.SchedulerReal,
            EwMkGraphicGadgetDefinitions.Image,
            EwMkGraphicGadgetDefinitions.Gauge18,
            EwMkGraphicGadgetDefinitions.Gauge12,
            EwMkGraphicGadgetDefinitions.DynamicBarGraph,
            EwMkGraphicGadgetDefinitions.BipolarDynamicBarGraph,
            EwMkGraphicGadgetDefinitions.SwitchButton,
            EwMkGraphicGadgetDefinitions.ImageDynamic,
            EwMkGraphicGadgetDefinitions.PushButton,
            EwMkGraphicGadgetDefinitions.InfoGraph,
            OceanicEwMkGraphicGadgetDefinitions.AutoModeIndicator,
            OceanicEwMkGraphicGadgetDefinitions.LinkButton,
            OceanicEwMkGraphicGadgetDefinitions.PrimaryButton,
            OceanicEwMkGraphicGadgetDefinitions.SecondaryButton,
            OceanicEwMkGraphicGadgetDefinitions.BarDigitalSetter,
            OceanicEwMkGraphicGadgetDefinitions.CircleDigitalSetter,
            OceanicEwMkGraphicGadgetDefinitions.AnalogClock11,
            OceanicEwMkGraphicGadgetDefinitions.AnalogClock16,
            OceanicEwMkGraphicGadgetDefinitions.DigitalClock12h,
            OceanicEwMkGraphicGadgetDefinitions.DigitalClock24h,
            OceanicEwMkGraphicGadgetDefinitions.Date,
            OceanicEwMkGraphicGadgetDefinitions.VerticalAnalogSetter,
            OceanicEwMkGraphicGadgetDefinitions.HorizontalAnalogSetter,
            OceanicEwMkGraphicGadgetDefinitions.VerticalDigitalSetter,
            OceanicEwMkGraphicGadgetDefinitions.HorizontalDigitalSetter,
            OceanicEwMkGraphicGadgetDefinitions.TemperatureSetter8,
            OceanicEwMkGraphicGadgetDefinitions.TemperatureSetter10,
            OceanicEwMkGraphicGadgetDefinitions.TemperatureSetter14,
            OceanicEwMkGraphicGadgetDefinitions.RoomTemperatureIndicator,
            OceanicEwMkGraphicGadgetDefinitions.VerticalText,
            OceanicEwMkGraphicGadgetDefinitions.HorizontalText,
            OceanicEwMkGraphicGadgetDefinitions.VerticalTextIndicator,
            OceanicEwMkGraphicGadgetDefinitions.HorizontalTextIndicator,
            OceanicEwMkGraphicGadgetDefinitions.Timer,
            OceanicEwMkGraphicGadgetDefinitions.ValueBlock4,
            OceanicEwMkGraphicGadgetDefinitions.ValueBlock3,
            OceanicEwMkGraphicGadgetDefinitions.ValueBlock2,
            OceanicEwMkGraphicGadgetDefinitions.ValueBlock1,
            OceanicEwMkGraphicGadgetDefinitions.Gauge14,
            OceanicEwMkGraphicGadgetDefinitions.Gauge8,
            OceanicEwMkGraphicGadgetDefinitions.DynamicBarGraph,
            OceanicEwMkGraphicGadgetDefinitions.BipolarDynamicBarGraph,
            OceanicEwMkGraphicGadgetDefinitions.Gauge10,
            OceanicEwMkGraphicGadgetDefinitions.PrimarySwitchButton,
            OceanicEwMkGraphicGadgetDefinitions.SecondarySwitchButton,
            OceanicEwMkGraphicGadgetDefinitions.PrimaryPushButton,
            OceanicEwMkGraphicGadgetDefinitions.SecondaryPushButton
        }.Select(g => g.TypeId).ToHashSet();

        public const string LogCategoryPrefix = "DISPLAY_";

        /// <summary>
        /// Category format given to the emitter on the editor path; it begins with the same text as
        /// LogCategoryPrefix.
        /// </summary>
        protected const string LogCategoryFormat = "DISPLAY_{0}_{1}";
        
        /// <summary>
        /// Empty by default; virtual so a derived validator can supply its own category list.
        /// </summary>
        public virtual string[] WhitelistedValidatorCategories => m_Empty;

        public virtual string[] BlacklistedValidatorCategories => m_Empty;

        /// <summary>
        /// Only HmiGraphicTemplateEditorView editors are handled; any other editor gets null, so
        /// callers must allow for a null result.
        /// </summary>
        public IDisposable AttachToEditor(IDeployPlatformSensitiveEditor editor, Item targetDevice,
            DeployPlatform platform,
            RALROVO.Core.Collections.ObservableDictionary<string, Validation.ValidationResult> validationDictionary)
        {
            if (editor is HmiGraphicTemplateEditorView graphicEditor)
            {
                // Capability key prefix for this platform's display part, passed on so the live
                // validator reads the same keys as the checks below.
                var caps = DeployPlatformsManager.Current.GetCapsKey(platform, DeployPlatformsHmiGraphicEditor.DisplayPlatform);
                
                var validatorInstance = new GraphicalTemplateValidatorInstance(graphicEditor, targetDevice, caps);
                   
                return GraphicalTemplateValidationHelpers.BuildValidatorAttachment(validatorInstance, validationDictionary);
            }
            return null;
        }
        
        /// <summary>
        /// Export path: the parameters supply the template, platform and device and also receive
        /// the results as the emitter. Nothing is cleared here first.
        /// </summary>
        public void ValidateDataModel(EwMkDisplayTemplateExportParameters parameters)
        {
            ValidateDataModelInternal(parameters.TargetTemplate, parameters.DeployPlatform, parameters.TargetDevice, parameters);
        }

        /// <summary>
        /// Editor path. Other editor types are ignored silently. Old errors on the template and
        /// earlier emitted results are cleared before the await, and the emitter is created and
        /// validation run only after attaching to the current command context.
        /// </summary>
        public async void ValidateDataModel(IDeployPlatformSensitiveEditor editor, DeployPlatformRegistration platform, Item targetDevice)
        {
            if (editor is HmiGraphicTemplateEditorView graphicEditor)
            {
                var template = graphicEditor.WrappedItem;
                template.ClearErrorsAndWarnings();

                ValidationResultEmitter.ClearValidationResults();
                await CommandContext.Current.AttachConfigureAwait();
                
                // The emitter is tied to the target device and the template's parent item and uses
                // LogCategoryFormat for its categories.
                var emitter = ValidationResultEmitter.Create(targetDevice, template.ParentItem, LogCategoryFormat);

                ValidateDataModelInternal(template, platform, targetDevice, emitter);
            }
        }
        
        protected virtual void ValidateDataModelInternal(HmiGraphicTemplate template, DeployPlatformRegistration platform, Item targetDevice,
            IValidationResultEmitter emitter)
        {
            // Hardware capability values of the target device, read afresh on each run.
            var caps = TerminalProperties.HwCapabilities.Get(targetDevice);
            var capsKey = DeployPlatformsManager.Current.GetCapsKey(platform.Platform, DeployPlatformsHmiGraphicEditor.DisplayPlatform);

            // Only GraphicEditorPageImpl pages whose Visible property is true are checked and
            // counted, so hidden pages never count toward the page limit. ToArray fixes the set,
            // so the repeated Count calls below do not re-run the query.
            var pages = template?.EditorPages
                .OfType<GraphicEditorPageImpl>()
                .Where(page => GraphicEditorPageBaseProperties.VisibleProperty.Get(page))
                .ToArray();
            
            // A null template gives null pages, and the method returns without emitting anything.
            if (pages == null)
                return;
            
            // Template-wide results are emitted before any page or gadget result.
            foreach (var item in CommonGraphicalTemplateValidation(pages, caps, platform))
                emitter.EmitValidationResult(item);
            
            GraphicPagesDataModelValidationImplementation(pages, targetDevice, platform, emitter);
        }

        private static void GraphicPagesDataModelValidationImplementation(IEnumerable<GraphicEditorPageImpl> pages, Item targetDevice, DeployPlatformRegistration platform,
            IValidationResultEmitter emitter)
        {
            var caps = TerminalProperties.HwCapabilities.Get(targetDevice);
            
            foreach (var page in pages)
            {
                // Each tuple carries the result in its second element; the first element is passed
                // to the helper along with it.
                foreach (var validationResult in page.CommonPropertyValidation(platform, targetDevice))
                {
                    GraphicalTemplateValidationHelpers.EmitPageValidationResult(emitter, page, validationResult.Item2,
                        validationResult.Item1);
                }

                // Page-level limit check, such as the gadget count on this page.
                foreach (var item in CommonGraphicEditorPageValidation(page, targetDevice, caps, platform))
                    GraphicalTemplateValidationHelpers.EmitPageValidationResult(emitter, page, item);
                
                foreach (var gadget in page.Gadgets)
                {
                    // An unsupported type only warns; the text names the gadget as Category/Name
                    // from its definition.
                    if (!IsSupportedGraphicalGadget(gadget.TypeId))
                    {
                        var warningText = SH.Format("{0}/{1}",
                            gadget.GadgetDefinition?.Category, gadget.GadgetDefinition?.Name);
                        var warning = ValidationResult.CreateWarning(SH.Format(
                            HmiTemplateValidationErrors.UnsupportedGadget, warningText));

                        GraphicalTemplateValidationHelpers.EmitGadgetValidationResult(emitter, gadget, warning);
                    }
					
                    // Property checks run for every gadget, supported or not.
                    foreach (var validationResult in gadget.CommonPropertyValidation(platform, targetDevice))
                    {
                        GraphicalTemplateValidationHelpers.EmitGadgetValidationResult(emitter, gadget, validationResult.Item2,
                            validationResult.Item1);
                    }
                }
            }
        }

        /// <summary>
        /// Exact-match lookup in the default string comparison, so a TypeId differing only in case
        /// counts as unsupported; null gives false.
        /// </summary>
        public static bool IsSupportedGraphicalGadget(string typeId) => m_SupportedGadgets.Contains(typeId);

        /// <summary>
        /// Lazy iterator: nothing is checked until the caller enumerates it. Missing capability
        /// keys read as 0, so a device without an "available" value counts as having no HMI
        /// support.
        /// </summary>
        private static IEnumerable<ValidationResult> CommonGraphicalTemplateValidation(IEnumerable<GraphicEditorPageImpl> pages, ControllerHwCapabilities caps, DeployPlatformRegistration platform)
        {
            var capsKey = DeployPlatformsManager.Current.GetCapsKey(platform.Platform, DeployPlatformsHmiGraphicEditor.DisplayPlatform);
            
            var hmiSupport = caps.TryGetValue(SH.Format("{0}.available", capsKey), 0) == 1;
            var maxPages = caps.TryGetValue(SH.Format("{0}.pagecount", capsKey), 0);

            if (!hmiSupport)
                yield return ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.NoHmiSupportFromDevice, platform.Platform.Name));

            // A page limit of 0 means no limit. For example, with pagecount 4 and 5 visible pages
            // this yields TooManyPages with 5 and 4. This error can be reported together with the
            // no-support error.
            if (maxPages != 0 && pages.Count() > maxPages)
                yield return ValidationResult.CreateError(SH.Format(HmiGraphicTemplateExportErrors.TooManyPages, pages.Count(), maxPages));

            // No visible pages is only a warning, not an error.
            if (pages.Count() == 0)
                yield return ValidationResult.CreateWarning(HmiGraphicTemplateExportErrors.NoVisibleOrValidPages);
        }

        /// <summary>
        /// Lazy iterator yielding at most one error for the page.
        /// </summary>
        private static IEnumerable<ValidationResult> CommonGraphicEditorPageValidation(GraphicEditorPageImpl page, Item targetDevice, ControllerHwCapabilities caps, DeployPlatformRegistration platform)
        {
            var capsKey = DeployPlatformsManager.Current.GetCapsKey(platform.Platform, DeployPlatformsHmiGraphicEditor.DisplayPlatform);
            // A missing or 0 gadgetsperpage value means no limit.
            var maxGadgetsPerPage = caps.TryGetValue(SH.Format("{0}.gadgetsperpage", capsKey), 0);
            var gadgetCount = page.Gadgets.Count();

            // The count includes unsupported gadgets. For example, a limit of 20 and 23 gadgets
            // yields TooManyGadgets with the page title, 23 and 20.
            if (maxGadgetsPerPage != 0 && gadgetCount > maxGadgetsPerPage)
                yield return ValidationResult.CreateError(SH.Format(HmiGraphicTemplateExportErrors.TooManyGadgets, page.Title, gadgetCount, maxGadgetsPerPage));
        }
    }
}
