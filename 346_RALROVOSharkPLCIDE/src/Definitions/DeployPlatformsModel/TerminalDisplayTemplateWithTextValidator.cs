using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.Wpf;
using RALROVO.Core;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.HmiEditor;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    /// <summary>
    /// Custom validator class, intended for use as a base class for a concrete validators,
    /// used for both HmiGraphicEditor (as a host document) and HmiEditor (as a target document).
    /// </summary>
    /// <remarks>
    /// <para>Implementation is provided for <see cref="HmiGraphicTemplateEditorView"/> containing
    /// <see cref="HmiGraphicTemplate"/> and contained <see cref="HmiTemplateEditorView"/> containing
    /// <see cref="HmiTextTemplate"/> document views/models.</para>
    /// </remarks>
    public class TerminalDisplayTemplateWithTextValidator : IGraphicalTemplateValidator, IDeployPlatformValidator, IUserRightsValidator
    {
        #region Constants

        /// <summary>
        /// Log category prefix.
        /// </summary>
        public const string LogCategoryPrefix = "DISPLAY_";

        /// <summary>
        /// Structured log category format: DISPLAY_{Terminal}_{Value}
        /// </summary>
        protected const string LogCategoryFormat = LogCategoryPrefix + "{0}_{1}";

        #endregion Constants

        #region Overrides IGraphicalTemplateValidator

        /// <inheritdoc/>
        public virtual string[] WhitelistedValidatorCategories => _Empty;

        /// <inheritdoc/>
        public virtual string[] BlacklistedValidatorCategories => _Empty;

        #endregion Overrides IGraphicalTemplateValidator

        #region Explicitly Implemented IDeployPlatformValidator

        /// <inheritdoc />
        IDisposable IDeployPlatformValidator.AttachToEditor(IDeployPlatformSensitiveEditor editor, Item targetDevice, DeployPlatform platform, ObservableDictionary<string, ValidationResult> validationDictionary)
        {
            // A graphic template editor gets a validator keyed to the display platform caps. A
            // text editor gets a memory validator keyed to the LCD caps and the platform memory
            // caps.
            if (editor is HmiGraphicTemplateEditorView graphicEditor)
            {
                var displayPlatformKey = DeployPlatformsManager.Current.GetCapsKey(platform, DeployPlatformsHmiGraphicEditor.DisplayPlatform);
                return GraphicalTemplateValidationHelpers.BuildValidatorAttachment(new GraphicalTemplateValidatorInstance(graphicEditor, targetDevice, displayPlatformKey), validationDictionary);
            }

            if (editor is HmiTemplateEditorView textEditor)
            {
                var template = textEditor.Template;
                var lcdPlatform = DeployPlatformsManager.Current.GetCapsKey(platform, DeployPlatformsHmiEditor.LCDPlatform);
                // Memory use is checked against both the LCD caps key and the platform memory caps
                // key.
                return TextTemplateValidationHelpers.BuildMemoryValidatorAttachment(new HT200BasedMemoryValidator(textEditor.Template, targetDevice, lcdPlatform, platform.MemoryCapsKey), validationDictionary);
            }

            // Any other editor type gets no attachment, and the caller receives null.
            return null;
        }

        /// <inheritdoc />
        async void IDeployPlatformValidator.ValidateDataModel(IDeployPlatformSensitiveEditor editor, DeployPlatformRegistration platform, Item targetDevice)
        {
            // Async void is to allow the DataModelModified event invocation to not wait until all validations are finished.

            if (editor is HmiGraphicTemplateEditorView graphicEditorView)
            {
                var template = graphicEditorView.WrappedItem;
                // Only pages that are IGraphicEditorPageView take part. Other page views are
                // filtered out rather than raising an error.
                var pages = graphicEditorView.Pages.OfType<IGraphicEditorPageView>().ToArray();

                // Stale errors and warnings on the template are dropped first so that each run
                // reports only what it finds now.
                template.ClearErrorsAndWarnings();

                // Clear previous logs
                ValidationResultEmitter.ClearValidationResults();

                // The result list was cleared on the calling context before this await, and only
                // then is the emitter created. So entries from an earlier run are gone before new
                // ones arrive, and DataModelModified is not held up waiting for validation to
                // finish.
                await CommandContext.Current.AttachConfigureAwait();

                var output = ValidationResultEmitter.Create(targetDevice, template.ParentItem, LogCategoryFormat);

                ValidateDataModelInternal(template, pages, platform, targetDevice, output); // NOTICE: Not Async validations (for now)
            }

            // This is a separate if, not an else. An editor that matches neither view type gets no
            // validation and no clearing.
            if (editor is HmiTemplateEditorView textEditorView)
            {
                var template = textEditorView.Template;

                template.ClearErrorsAndWarnings();

                // Clear previous logs
                ValidationResultEmitter.ClearValidationResults();

                // Same order as the graphic branch: clear first, then resume on the command
                // context, then create the emitter and validate.
                await CommandContext.Current.AttachConfigureAwait();

                var output = ValidationResultEmitter.Create(targetDevice, template.ParentItem, LogCategoryFormat);

                ValidateTextDataModelInternal(template, platform, targetDevice, output); // NOTICE: Not Async validations (for now)
            }
        }

        #endregion Explicitly Implemented IDeployPlatformValidator

        #region Explicitly Implemented IGraphicalTemplateValidator

        /// <inheritdoc />
        void IGraphicalTemplateValidator.ValidateDataModel(BuildHmiGraphicTemplateBundleParameters parameters)
        {
            var targetDevice = parameters.TargetDevice;
            var platform = parameters.DeployPlatform;
            var template = parameters.TargetTemplate;
            // Pages come from the bundle parameters rather than from an open editor, so this path
            // works without a view. The same internal checks run as in the editor path.
            var pages = parameters.GetRegisteredPages();

            // The parameters object itself serves as the emitter, so results go into the build
            // output.
            ValidateDataModelInternal(template, pages, platform, targetDevice, parameters);
        }

        /// <inheritdoc />
        void IGraphicalTemplateValidator.ValidateConnections(BuildHmiGraphicTemplateBundleParameters parameters)
        {
            var targetDevice = parameters.TargetDevice;
            var hwCapabilities = TerminalProperties.HwCapabilities.Get(targetDevice);
            var solutionItem = parameters.TargetTemplate.ParentItem;
            // The maximum connection count is read from the terminal hardware capabilities under
            // this key.
            HmiTemplateValidationHelpers.ValidateTerminalConnections(parameters, solutionItem, hwCapabilities, "capabilities.communication.maxconnectioncount");
        }

        /// <inheritdoc />
        void IGraphicalTemplateValidator.ValidateExportModel(BuildHmiGraphicTemplateBundleParameters parameters)
        {
            var targetDevice = parameters.TargetDevice;
            var platform = parameters.DeployPlatform;
            var solutionItem = parameters.TargetTemplate.ParentItem;
            var pages = parameters.GetRegisteredPages();

            // One helper handles export-model checks for both graphic and text pages.
            GraphicalTextTemplateValidationHelpers.MixedPagesExportModelValidationImplementation(parameters, targetDevice, platform, solutionItem, pages);
        }

        /// <inheritdoc />
        void IGraphicalTemplateValidator.ValidateExportFiles(BuildHmiGraphicTemplateBundleParameters parameters)
        {
            var displayPlatformKey = parameters.GetCapsKey();
            var targetDevice = parameters.TargetDevice;
            var outputFolder = parameters.WorkingDirectory;
            var platformCapsKey = parameters.DeployPlatform.Platform.MemoryCapsKey;

            // Measures the exported files in the working directory against the display caps and
            // memory caps. The results are grouped under the "HMI Export statistics" heading.
            var results = HmiTemplateValidationHelpers.ValidateMemoryConstraintsForExport(targetDevice, GT._("HMI Export statistics"), displayPlatformKey, platformCapsKey, outputFolder.FullName, false);

            // Every memory result is forwarded, whatever its level.
            foreach (var validationResult in results)
                parameters.EmitValidationResult(validationResult);
        }

        #endregion Explicitly Implemented IGraphicalTemplateValidator

        #region Virtual Methods

        /// <summary>
        /// Perform graphical template data model validation logic, used by <see cref="ValidateDataModel(IDeployPlatformSensitiveEditor,DeployPlatformRegistration,RALROVO.ApplicationModel.Infrastructure.Document.Item)"/> and <see cref="IGraphicalTemplateValidator.ValidateDataModel(BuildHmiGraphicTemplateBundleParameters)"/>
        /// </summary>
        /// <remarks>
        /// <para>Existing validations, clearing or previously log entries, etc. are being handled by directly called wrappers.</para>
        /// <para>Performs validation independently from the caller, meaning either for HmiGraphicEditor or HmiEditor.</para>
        /// </remarks>
        /// <param name="template">The template being validated, usually coming from the document model.</param>
        /// <param name="pages">The template editor pages, some of which are graphical view pages.</param>
        /// <param name="platform">Terminal template platform.</param>
        /// <param name="targetDevice">The target terminal document item.</param>
        /// <param name="output">Destination of the validation results.</param>
        protected virtual void ValidateDataModelInternal(HmiGraphicTemplate template, IGraphicEditorPageView[] pages, DeployPlatformRegistration platform, Item targetDevice, IValidationResultEmitter output)
        {
            var hwCapabilities = TerminalProperties.HwCapabilities.Get(targetDevice);

            _ = DeployPlatformsManager.Current.GetCapsKey(platform.Platform, DeployPlatformsHmiGraphicEditor.DisplayPlatform);
            _ = DeployPlatformsManager.Current.GetCapsKey(platform.Platform, DeployPlatformsHmiEditor.LCDPlatform);

            var solutionItem = template.ParentItem;

            // The order of results is: common graphical checks first, then the mixed graphic/text
            // page checks, then per-gadget support errors.
            foreach (var result in GraphicalTemplateValidationHelpers.CommonGraphicalTemplateValidation(targetDevice, hwCapabilities, platform, pages))
                output.EmitValidationResult(result);

            GraphicalTextTemplateValidationHelpers.MixedPagesDataModelValidationImplementation(output, targetDevice, platform, solutionItem, pages);

            foreach (var page in pages)
            {
                // Validate gadgets
                if (page is IGraphicEditorGraphicPageView graphicPage)
                {
                    foreach (var gadgetView in graphicPage.AllGadgets)
                    {
                        // Whitelist
                        var gadget = gadgetView.WrappedItem;

                        // ReSharper disable once InvertIf
                        if (IsSupportedGraphicalGadget(gadget) == false)
                        {
                            // Uses the definition name when it is known. With no GadgetDefinition,
                            // the message gets a null name instead of throwing.
                            var result = ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.UnsupportedGadget, gadget.GadgetDefinition?.Name));
                            // Attaches the result to the gadget itself, so the message points at
                            // that element rather than at the page.
                            GraphicalTemplateValidationHelpers.EmitGadgetValidationResult(output, gadget, result);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Graphical text template data model validation logic, used by <see cref="ValidateDataModel(IDeployPlatformSensitiveEditor,DeployPlatformRegistration,RALROVO.ApplicationModel.Infrastructure.Document.Item)"/>
        /// </summary>
        /// <remarks>
        /// <para>Existing validations, clearing or previously log entries, etc. are being handled by directly called wrappers.</para>
        /// <para>Performs validation independently from the caller, meaning either for HmiGraphicEditor (as a host document) or HmiEditor (as a target document).</para>
        /// </remarks>
        /// <param name="template">The template being validated, usually coming from the document model.</param>
        /// <param name="platform">Terminal template platform.</param>
        /// <param name="targetDevice">The target terminal document item.</param>
        /// <param name="output">Destination of the validation results.</param>
        protected virtual void ValidateTextDataModelInternal(HmiTextTemplate template, DeployPlatformRegistration platform, Item targetDevice, IValidationResultEmitter output)
        {
            var lcdPlatformKey = DeployPlatformsManager.Current.GetCapsKey(platform.Platform, DeployPlatformsHmiEditor.LCDPlatform);
            // Text templates are checked only through the shared helper, using the LCD caps key
            // and the platform memory caps key.
            GraphicalTextTemplateValidationHelpers.TextTemplateDataModelValidation(template, targetDevice, lcdPlatformKey, platform.Platform.MemoryCapsKey, platform, output);
        }

        /// <summary>
        /// Way to override or enhance default gadget support logic.
        /// </summary>
        /// <remarks>By default, supports <see cref="HmiGraphicEditor.HmiGraphicGadgetDefinitions"/></remarks>
        /// <param name="gadget">Gadget view wrapped item.</param>
        /// <returns><c>true</c> - supported gadget type; otherwise, <c>false</c>.</returns>
        protected virtual bool IsSupportedGraphicalGadget(GadgetBase gadget)
        {
            // Not supported gadgets lead to an Error level validation message

            // Default implementation:
            return m_SupportedGadgets.Contains(gadget.TypeId);
        }

        #endregion Virtual Methods

        /// <inheritdoc />
        IEnumerable<GroupsParameters> IUserRightsValidator.GetSpecialGroups()
        {
            var internalGroups = GroupsEditorHelpers.GetInternalGroups();
            var availableGroup = GroupsParametersManager.Current.FindGroupFromPrototype(GroupsParametersPrototypes.AlarmsViewPrototype, internalGroups);

            // Returns no group when the alarms-view prototype has no match among the internal
            // groups, so an empty sequence is a valid result.
            if (availableGroup != null)
                yield return availableGroup;
        }

        /// <inheritdoc />
        IEnumerable<ValidationResult> IUserRightsValidator.ValidateUsers(Item device, UserRightsParameters[] users)
        {
            // The special groups are computed once into an array, so the enumeration is not
            // repeated for each check below.
            var specialGroups = (this as IUserRightsValidator)?.GetSpecialGroups().ToArray();

            // Directly assigned groups are collected twice: once excluding and once including
            // serializable groups. The usage check needs both sets.
            var directUsersPermissionsNonSerializable = HmiTemplateValidationHelpers.GetDirectlyAssignedGroups(users, false);
            var directUsersPermissionsSerializable = HmiTemplateValidationHelpers.GetDirectlyAssignedGroups(users, true);

            foreach (var validationResult in HmiTemplateValidationHelpers.ValidateUserInternalGroupsUsage(directUsersPermissionsNonSerializable, directUsersPermissionsSerializable, specialGroups))
                yield return validationResult;
        }

        /// <inheritdoc />
        IEnumerable<ValidationResult> IUserRightsValidator.ValidateGroups(Item device, GroupsParameters[] groups)
        {
            // No group-level rules apply for these platforms, so any group list gives no results.
            yield break;
        }

        /// <inheritdoc />
        IEnumerable<UserRightsParameters> IUserRightsValidator.InitDefaultUsers(Item device, IEnumerable<UserRightsParameters> result)
        {
            // The default users are passed through unchanged.
            return result;
        }

        #region Static Members

        /// <summary>
        /// One shared empty array. An empty whitelist and blacklist means no validator categories
        /// are filtered by these properties.
        /// </summary>
        private static readonly string[] _Empty = new string[0];
        /// <summary>
        /// The set holds gadget TypeId values, not definitions, so it can be compared directly with
        /// GadgetBase.TypeId. A gadget type missing from this list is reported as an Error on every
        /// graphic page where it appears.
        /// </summary>
        private static readonly HashSet<string> m_SupportedGadgets = new[]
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
            HmiGraphicGadgetDefinitions.TemplateGadget,
            HmiGraphicGadgetDefinitions.PopupGadget,
            HmiGraphicGadgetDefinitions.TextSetterGadget,
            HmiGraphicGadgetDefinitions.SliderGadget,
        }.Select(g => g.TypeId).ToHashSet();

        #endregion Static Members
    }
}
