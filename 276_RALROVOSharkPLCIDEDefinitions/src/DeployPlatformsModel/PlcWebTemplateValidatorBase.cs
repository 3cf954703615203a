/*
 * Checks HMI templates against what a web deploy platform supports, for both graphical and text
 * templates. Two entry paths lead to the same checks: an open editor, which clears old results and
 * builds a ValidationResultEmitter, and a bundle build, where the parameters object itself
 * receives the results. Graphical data-model validation runs the common graphical checks, then the
 * mixed-page checks, then flags every gadget on a graphical page whose type is not in a fixed set.
 * Export checks cover the mixed-page export model and memory use of the exported files, and the
 * terminal subclass adds a connection-count limit.
 */
using RALROVO.Core.Gettext;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Views;
using Gettext = RALROVO.Core.Gettext.GT;
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Views.HmiEditor;

// ReSharper disable once CheckNamespace

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Abstract base that serves both as a deploy-platform validator bound to editors and as a
    /// graphical-template validator called during bundle builds; most steps are virtual so a
    /// platform subclass can extend or replace them.
    /// </summary>
    public abstract class PlcWebTemplateValidatorBase : IDeployPlatformValidator, IGraphicalTemplateValidator
    {
        /// <summary>
        /// One shared empty array returned by the default category lists, so each call does not
        /// allocate a new one.
        /// </summary>
        private static readonly string[] m_Empty = new string[0];
        /// <summary>
        /// Holds the TypeId of each of the 24 listed gadget definitions; IsSupportedGraphicalGadget
        /// matches a gadget against this set by its TypeId, and any gadget type not listed here is
        /// reported as unsupported.
        /// </summary>
        private static readonly HashSet<string> m_SupportedGadgets = new HashSet<string>(
            new HmiGraphicGadgetBaseDefinition[]
            {
                HmiGraphicGadgetDefinitions.AnalogIndicatorGadget,
                HmiGraphicGadgetDefinitions.AnalogSetterGadget,
                HmiGraphicGadgetDefinitions.ProgressBarGadget,
                HmiGraphicGadgetDefinitions.DigitalIndicatorGadget,
                HmiGraphicGadgetDefinitions.DigitalSetterGadget,
                HmiGraphicGadgetDefinitions.DigitalSetterComboGadget,
                HmiGraphicGadgetDefinitions.DigitalSetterButtonsGadget,
                HmiGraphicGadgetDefinitions.DateTimeIndicatorGadget,
                HmiGraphicGadgetDefinitions.DateTimeSetterGadget,
                HmiGraphicGadgetDefinitions.TpgBoolGadget,
                HmiGraphicGadgetDefinitions.TpgIntGadget,
                HmiGraphicGadgetDefinitions.TpgRealGadget,
                HmiGraphicGadgetDefinitions.AlarmGadget,
                HmiGraphicGadgetDefinitions.AlarmPointGadget,
                HmiGraphicGadgetDefinitions.ChartGadget,
                HmiGraphicGadgetDefinitions.TextGadget,
                HmiGraphicGadgetDefinitions.ImageGadget,
                HmiGraphicGadgetDefinitions.RectangleGadget,
                HmiGraphicGadgetDefinitions.LinkGadget,
                HmiGraphicGadgetDefinitions.GadgetGroupingGadget,
                HmiGraphicGadgetDefinitions.PopupGadget,
                HmiGraphicGadgetDefinitions.TemplateGadget,
                HmiGraphicGadgetDefinitions.TextSetterGadget,
                HmiGraphicGadgetDefinitions.SliderGadget,
            }.Select(g => g.TypeId));

        /// <summary>
        /// Passed to each ValidationResultEmitter created for an editor.
        /// </summary>
        public const string LogCategoryPrefix = "WEB_";

        /// <summary>
        /// The format adds two parts after the prefix, so the arguments "A" and "B" give "WEB_A_B".
        /// </summary>
        protected const string LogCategoryFormat = "WEB_{0}_{1}";

        /// <summary>
        /// Both category lists are empty by default; a subclass overrides them to supply its own
        /// categories.
        /// </summary>
        public virtual string[] WhitelistedValidatorCategories => m_Empty;
        public virtual string[] BlacklistedValidatorCategories => m_Empty;

        IDisposable IDeployPlatformValidator.AttachToEditor(IDeployPlatformSensitiveEditor editor,
            Item device, DeployPlatform platform, ObservableDictionary<string, ValidationResult> validationDictionary)
        {
            // Only the two template editor kinds get an attachment; any other editor falls through
            // and gets null.
            switch (editor)
            {
                case HmiGraphicTemplateEditorView graphicTemplateView:
                    // The caps key is looked up for the display platform, so graphical templates
                    // are measured against the display capabilities of the chosen platform.
                    return GraphicalTemplateValidationHelpers.BuildValidatorAttachment(
                    new GraphicalTemplateValidatorInstance(
                        graphicTemplateView, device, DeployPlatformsManager.Current.GetCapsKey(platform,
                        DeployPlatformsHmiGraphicEditor.DisplayPlatform)), validationDictionary);
                // Text templates are checked for memory instead, using the LCD-platform caps key
                // together with the platform's own memory caps key.
                case HmiTemplateEditorView _:
                    HmiTextTemplate template = ((HmiTemplateEditorView)editor).Template;
                    var specificCapsKey = DeployPlatformsManager.Current.GetCapsKey(platform, DeployPlatformsHmiEditor.LCDPlatform);
                    return TextTemplateValidationHelpers.BuildMemoryValidatorAttachment(
                    new HT200BasedMemoryValidator(template, device, specificCapsKey, platform.MemoryCapsKey), validationDictionary);
            }

            return null;
        }

        /// <summary>
        /// Fire-and-forget entry point from an editor: for each editor kind it clears old results,
        /// switches to the command context, and then runs the same internal validation the bundle
        /// path uses.
        /// </summary>
        async void IDeployPlatformValidator.ValidateDataModel(IDeployPlatformSensitiveEditor editor,
            DeployPlatformRegistration platform, Item targetDevice)
        {
            switch (editor)
            {
                case HmiGraphicTemplateEditorView graphicTemplateView:
                    {
                        HmiGraphicTemplate template = graphicTemplateView.WrappedItem;
                        // The following line assumes that pages of the editor are always synchronized with
                        // those of the template (and thus those of the bundle parameters we eventually
                        // build), which is the case currently.
                        IGraphicEditorPageView[] pages = graphicTemplateView.Pages.OfType<IGraphicEditorPageView>().ToArray();
                        // Old errors and warnings on the template and in the emitter are cleared
                        // before new ones are produced.
                        template.ClearErrorsAndWarnings();

                        ValidationResultEmitter.ClearValidationResults();

                        // Everything above runs synchronously in the caller; the validation below
                        // only runs after attaching to the current command context.
                        await CommandContext.Current.AttachConfigureAwait();

                        // The emitter ties results to the target device and to the template's
                        // parent item, and tags them with the web prefix.
                        var output = new ValidationResultEmitter(targetDevice, template.ParentItem,
                            LogCategoryPrefix);
                        ValidateDataModelInternal(template, pages, platform, targetDevice, output);
                    }
                    break;
                // Same sequence as the graphical case, but for text templates, which have no pages
                // and go to the text validation.
                case HmiTemplateEditorView tplView:
                    {
                        var template = tplView.Template;
                        template.ClearErrorsAndWarnings();

                        ValidationResultEmitter.ClearValidationResults();

                        await CommandContext.Current.AttachConfigureAwait();

                        var output = new ValidationResultEmitter(targetDevice, template.ParentItem,
                            LogCategoryPrefix);
                        ValidateTextDataModelInternal(template, platform, targetDevice, output);
                    }
                    break;
            }
        }

        /// <summary>
        /// Bundle-build path: inputs come from the build parameters, and the parameters object is
        /// also passed as the emitter, so results land in the build instead of in a new emitter.
        /// </summary>
        void IGraphicalTemplateValidator.ValidateDataModel(BuildHmiGraphicTemplateBundleParameters parameters)
        {
            Item device = parameters.TargetDevice;
            DeployPlatformRegistration platform = parameters.DeployPlatform;
            HmiGraphicTemplate template = parameters.TargetTemplate;
            IGraphicEditorPageView[] pages = parameters.GetRegisteredPages();

            ValidateDataModelInternal(template, pages, platform, device, parameters);
        }

        void IGraphicalTemplateValidator.ValidateConnections(BuildHmiGraphicTemplateBundleParameters parameters)
        {
            Item device = parameters.TargetDevice;
            Item solution = parameters.TargetTemplate.ParentItem;
            // The device's hardware capabilities decide how many terminal connections the check
            // allows.
            ControllerHwCapabilities caps = TerminalProperties.HwCapabilities.Get(device);

            HmiTemplateValidationHelpers.ValidateTerminalConnections(parameters, solution, caps, null);
        }

        /// <inheritdoc />
        public virtual void ValidateExportModel(BuildHmiGraphicTemplateBundleParameters parameters)
        {
            Item device = parameters.TargetDevice;
            DeployPlatformRegistration platform = parameters.DeployPlatform;
            Item solution = parameters.TargetTemplate.ParentItem;
            IGraphicEditorPageView[] pages = parameters.GetRegisteredPages();

            // Export-model checks are delegated to the mixed-page helper; subclasses call this
            // base first and then add their own checks.
            GraphicalTextTemplateValidationHelpers.MixedPagesExportModelValidationImplementation(parameters,
                device, platform, solution, pages);

        }

        /// <inheritdoc />
        public virtual void ValidateExportFiles(BuildHmiGraphicTemplateBundleParameters parameters)
        {
            string terminalSpecificCapsKey = parameters.GetCapsKey();
            Item device = parameters.TargetDevice;
            DirectoryInfo exportFilesPath = parameters.WorkingDirectory;
            // Memory limits come from two keys: the terminal-specific caps key of the build and
            // the platform's memory caps key.
            string memoryCapsKey = parameters.DeployPlatform.Platform.MemoryCapsKey;
            // Statistics are computed over the parent of the working directory; for a working
            // directory "out/bundle" the path passed on is "out".
            DirectoryInfo outputPath = exportFilesPath.Parent;

            foreach (ValidationResult validationResult in HmiTemplateValidationHelpers.ValidateMemoryConstraintsForExport(
                    device,
                    GT._("HMI Export statistics"),
                    terminalSpecificCapsKey,
                    memoryCapsKey,
                    outputPath.FullName,
                    false))
            {
                // Each memory result is forwarded unchanged to the build parameters.
                parameters.EmitValidationResult(validationResult);
            }
        }

        /// <summary>
        /// Validate the data model of a graphical template, internal implementation.
        /// </summary>
        /// <param name="template">Input. The current template that we are validating data for.</param>
        /// <param name="pages">Input. List of pages of the current template.</param>
        /// <param name="platform">Input. The target of our deployment.</param>
        /// <param name="targetDevice">Input. The target device of our deployment.</param>
        /// <param name="output">Input. The emitter to which we should send any found error or warning.</param>
        protected virtual void ValidateDataModelInternal(HmiGraphicTemplate template, IGraphicEditorPageView[] pages, DeployPlatformRegistration platform,
            Item targetDevice, IValidationResultEmitter output)
        {
            ControllerHwCapabilities caps = TerminalProperties.HwCapabilities.Get(targetDevice);
            var defaultCapsKey = DeployPlatformsManager.Current.GetCapsKey(platform.Platform, DeployPlatformsHmiGraphicEditor.DisplayPlatform);
            var specificCapsKey = DeployPlatformsManager.Current.GetCapsKey(platform.Platform, DeployPlatformsHmiEditor.LCDPlatform);
            Item solution = template.ParentItem;

            // Common graphical checks run first, followed by the mixed-page checks, and the
            // per-gadget support check runs last.
            foreach (ValidationResult validationResult in GraphicalTemplateValidationHelpers.CommonGraphicalTemplateValidation(
                    targetDevice, caps, platform, pages))
            {
                output.EmitValidationResult(validationResult);
            }

            // Mixed page data model validation
            GraphicalTextTemplateValidationHelpers.MixedPagesDataModelValidationImplementation(output,
                targetDevice, platform, solution, pages);

            // Pages that are not graphical page views, such as text pages, are skipped.
            foreach (IGraphicEditorPageView pageView in pages)
            {
                // We only validate graphical pages, as text pages don't need validation.
                if (!(pageView is IGraphicEditorGraphicPageView graphicalPageView))
                {
                    continue;
                }

                // AllGadgets is walked so every gadget on the page is checked, and each
                // unsupported one gets its own error.
                foreach (IGraphicGadgetView gadgetView in graphicalPageView.AllGadgets)
                {
                    GadgetBase gadget = gadgetView.WrappedItem;
                    if(!IsSupportedGraphicalGadget(gadget))
                    {
                        ValidationResult result =
                            ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.UnsupportedGadget, gadget.GadgetDefinition?.Name));
                        GraphicalTemplateValidationHelpers.EmitGadgetValidationResult(output, gadget, result);
                    }
                }
            }
        }

        /// <summary>
        /// Virtual so a platform can widen or narrow the supported set; the default is a membership
        /// test on the static TypeId set.
        /// </summary>
        protected virtual bool IsSupportedGraphicalGadget(GadgetBase gadget)
        {
            return m_SupportedGadgets.Contains(gadget.TypeId);
        }

        protected virtual void ValidateTextDataModelInternal(HmiTextTemplate template, DeployPlatformRegistration platform,
            Item targetDevice, IValidationResultEmitter output)
        {
            // Text templates are validated against the LCD-platform caps key and the platform's
            // memory caps key, with results sent to the given emitter.
            var specificCapsKey = DeployPlatformsManager.Current.GetCapsKey(platform.Platform, DeployPlatformsHmiEditor.LCDPlatform);
            GraphicalTextTemplateValidationHelpers.TextTemplateDataModelValidation(template,
                targetDevice, specificCapsKey, platform.Platform.MemoryCapsKey, platform, output);
        }
    }

    /// <summary>
    /// Validation for terminal devices, which also checks the number of terminal connections.
    /// </summary>
    public class TerminalWebTemplateValidator : PlcWebTemplateValidator
    {
        /// <summary>
        /// Runs the base export checks, then compares the number of registered connections with the
        /// device limit. A missing limit reads as -1 and skips the check; with a limit of 4, five
        /// connections give an error, while four pass.
        /// </summary>
        public override void ValidateExportModel(BuildHmiGraphicTemplateBundleParameters parameters)
        {
            base.ValidateExportModel(parameters);

            Item device = parameters.TargetDevice;
            int maxConnections = TerminalProperties.HwCapabilities.Get(device).TryGetValue(
                "capabilities.communication.maxconnectioncount", -1);
            int registeredConnections = parameters.GetRegisteredConnections().Length;
            if (maxConnections >= 0 && registeredConnections > maxConnections)
            {
                parameters.EmitValidationResult(ValidationResult.CreateError(
                    SH.Format(HmiTemplateValidationErrors.TooManyTerminalConnections, registeredConnections,
                        maxConnections)));
            }
        }
    }
}
