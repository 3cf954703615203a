/*
 * Validates HMI graphic templates against a terminal device and its deploy platform, both live in
 * the graphic template editor and during a bundle build. In the editor path, AttachToEditor hooks
 * a validator instance to the editor view, and ValidateDataModel clears earlier results before
 * running the shared checks through ValidateDataModelInternal into a fresh emitter. In the build
 * path, BuildHmiGraphicTemplateBundleParameters supplies the device, platform and pages and also
 * collects the results. Its four public methods cover the data model, the export model with its
 * connection limit, the connections, and the memory use of the exported files. Each check reads
 * the hardware capabilities from the target device itself, so the class keeps no state beyond one
 * shared empty array.
 */
using System;
using System.IO;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.Core.Collections;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    public class TerminalDisplayTemplateValidator : IGraphicalTemplateValidator, IDeployPlatformValidator
    {
        #region IGraphicalTemplateValidator Members

        /// <summary>
        /// Returns the shared empty array, so this validator lists no whitelisted categories.
        /// </summary>
        public string                                 [] WhitelistedValidatorCategories
        {
            get
            {
                return m_Empty;
            }
        }

        /// <summary>
        /// Also the shared empty array, so no categories are blacklisted either.
        /// </summary>
        public string                                 [] BlacklistedValidatorCategories
        {
            get
            {
                return m_Empty;
            }
        }

        #endregion

        #region IDeployPlatformValidator Members

        /// <summary>
        /// Only the graphic template editor view gets a validator. For any other editor this
        /// returns null, so the caller has no attachment to dispose.
        /// </summary>
        IDisposable IDeployPlatformValidator.AttachToEditor(IDeployPlatformSensitiveEditor                                                          editor,
                                                            Item                                                                                   targetDevice,
                                                            DeployPlatform                                                                         platform,
                                                            ObservableDictionary<string, ValidationResult>                                         validationDictionary)
        {
            if (editor is HmiGraphicTemplateEditorView)
            {
                // The validator instance is keyed by the display caps that the deploy platform
                // resolves for the HMI display platform.
                var validatorInstance = new GraphicalTemplateValidatorInstance((HmiGraphicTemplateEditorView)editor, targetDevice,
                                                                               DeployPlatformsManager.Current.GetCapsKey(platform, DeployPlatformsHmiGraphicEditor.DisplayPlatform));
                return GraphicalTemplateValidationHelpers.BuildValidatorAttachment(validatorInstance, validationDictionary);
            }
            return null;
        }

        /// <summary>
        /// Being async void, this returns to the caller at the first await. The work after that
        /// point runs later, and its exceptions cannot be caught by the caller.
        /// </summary>
        async void IDeployPlatformValidator.ValidateDataModel(IDeployPlatformSensitiveEditor       editor,
                                                              DeployPlatformRegistration           platform,
                                                              Item                                 targetDevice)
        {
            // Other editor types are skipped without any result.
            var view = editor as HmiGraphicTemplateEditorView;
            if (view != null)
            {
                var template = view.WrappedItem;
                var pages    = view.Pages.OfType<IGraphicEditorPageView>().ToArray();

                // Earlier errors on the template and earlier emitted results are cleared before
                // the await, so the new run starts from an empty set.
                template.ClearErrorsAndWarnings();
                ValidationResultEmitter.ClearValidationResults();

                await CommandContext.Current.AttachConfigureAwait();
                // The emitter is built after the await and ties its results to the template's
                // parent item, the device and LogCategory.
                var output   = new ValidationResultEmitter(template.ParentItem, targetDevice, LogCategory);

                ValidateDataModelInternal(template, pages, platform, targetDevice, output);
            }
        }

        /// <summary>
        /// This is virtual so that a subclass can change which checks run in the editor path.
        /// </summary>
        protected virtual void ValidateDataModelInternal(HmiGraphicTemplate template, IGraphicEditorPageView[] pages, DeployPlatformRegistration platform, Item targetDevice, IValidationResultEmitter output)
        {
            var hwCaps      = TerminalProperties.HwCapabilities.Get(targetDevice);
            var displayCaps = DeployPlatformsManager.Current.GetCapsKey(platform.Platform, DeployPlatformsHmiGraphicEditor.DisplayPlatform);
            var parent      = template.ParentItem;

            // The common template checks yield their results one at a time. Each result is
            // forwarded to the emitter, and then the per-page data model checks write to the same
            // emitter directly.
            foreach (var result in GraphicalTemplateValidationHelpers.CommonGraphicalTemplateValidation(targetDevice, hwCaps, platform, pages))
            {
                output.EmitValidationResult(result);
            }

            GraphicalTemplateValidationHelpers.GraphicalPagesDataModelValidationImplementation(output, targetDevice, platform, pages, hwCaps);
        }


        #region BuildHmiGraphicTemplateBundleParameters implementation
        /// <summary>
        /// The same two steps as the editor path, except that the pages come from the build
        /// parameters, which also act as the result sink.
        /// </summary>
        public void ValidateDataModel(BuildHmiGraphicTemplateBundleParameters parameters)
        {
            var targetDevice = parameters.TargetDevice;
            var hwCaps       = TerminalProperties.HwCapabilities.Get(targetDevice);
            var platform     = parameters.DeployPlatform;
            var pages        = parameters.GetRegisteredPages();

            foreach (var result in GraphicalTemplateValidationHelpers.CommonGraphicalTemplateValidation(targetDevice, hwCaps, platform, pages))
            {
                parameters.EmitValidationResult(result);
            }

            GraphicalTemplateValidationHelpers.GraphicalPagesDataModelValidationImplementation(parameters, targetDevice, platform, pages, hwCaps);
        }

        public void ValidateExportModel(BuildHmiGraphicTemplateBundleParameters parameters)
        {
            var platform     = parameters.DeployPlatform;
            var targetDevice = parameters.TargetDevice;
            var hwCaps       = TerminalProperties.HwCapabilities.Get(targetDevice);
            var pages        = parameters.GetRegisteredPages();

            // The per-page export checks run first. The connection limit is then checked
            // separately against the device caps.
            GraphicalTemplateValidationHelpers.GraphicalPagesExportModelValidationImplementation(parameters, targetDevice, platform, pages);

            // For example, with a maxconnectioncount of 4 and 5 registered connections, one error
            // is emitted with the values 5 and 4. With exactly 4 connections, nothing is emitted.
            var maximumConnections = hwCaps.TryGetValue("capabilities.communication.maxconnectioncount", -1);
            var connections        = parameters.GetRegisteredConnections().Length;
            // Connection count rule: if the device caps carry no max-connection entry, the
            // fallback of -1 sets no limit.
            if (maximumConnections >= 0 && connections > maximumConnections)
            {
                parameters.EmitValidationResult(ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.TooManyTerminalConnections, connections, maximumConnections)));
            }
        }

        /// <summary>
        /// The connected data sources and controllers: their source settings and images, as the
        /// text page's terminal validator checks them (the connection count is checked with the
        /// export model).
        /// </summary>
        public void ValidateConnections(BuildHmiGraphicTemplateBundleParameters parameters)
        {
            // The template's parent item and the device's hardware capabilities are passed on, and
            // the helper emits into the parameters.
            HmiTemplateValidationHelpers.ValidateTerminalConnections(parameters, parameters.TargetTemplate.ParentItem,
                TerminalProperties.HwCapabilities.Get(parameters.TargetDevice), null);
        }

        public void ValidateExportFiles(BuildHmiGraphicTemplateBundleParameters parameters)
        {
            // The exported files are measured in the working directory, using its full path.
            DirectoryInfo targetDir     = parameters.WorkingDirectory;
            var           targetDevice  = parameters.TargetDevice;
            var           displayCapsId = parameters.GetCapsKey(DeployPlatformsHmiGraphicEditor.DisplayPlatform);
            var           platformCaps  = parameters.DeployPlatform.Platform.MemoryCapsKey;

            // The display caps key and the platform's memory caps key set the limits. Each result
            // that comes back is forwarded in order.
            var results = HmiTemplateValidationHelpers.ValidateMemoryConstraintsForExport(targetDevice, GT._("HMI Export statistics"), displayCapsId, platformCaps, targetDir.FullName, false);

            foreach (var result in results)
            {
                parameters.EmitValidationResult(result);
            }
        }
        #endregion


        /// <summary>
        /// A single shared empty array, returned by both category properties, so no new array is
        /// allocated on each get.
        /// </summary>
        private static readonly string[] m_Empty = new string[0];
        #endregion

        /// <summary>
        /// Used as the log category of the emitter created in the editor path.
        /// </summary>
        public const string                              LogCategory                  = "abcads";
    }

}
