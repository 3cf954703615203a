/*
 * Checks SCADA data models against a target device and deploy platform and sends warnings and
 * errors to validation emitters. During a bundle build, ValidateDataModel checks the data-point
 * tables collected in the build workspace, and the schema methods check the visible pages of a
 * graphic template editor. Inside the IDE, the explicit interface method re-validates whichever
 * editor is open after clearing earlier results. Schema checking runs the shared page validation,
 * then warns about each gadget on a graphic page whose type id is not in a fixed supported set.
 * The whitelist and blacklist are exposed as validator categories through
 * IDeployPlatformValidator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Util.Logging;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    public class DefaultScadaValidator : IScadaValidator, IDeployPlatformValidator
    {
        private const string LogCategory = "SCADA";

        /// <summary>
        /// Each list holds one category name, and every read returns the same shared array
        /// instance.
        /// </summary>
        private static readonly string[] m_WhiteList = new string[] { "RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel.ScadaSpecific" };
        private static readonly string[] m_BlackList = new string[] { "RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel.ScadaExcluded" };

        string[] IDeployPlatformValidator.WhitelistedValidatorCategories
        {
            get { return m_WhiteList; }
        }

        string[] IDeployPlatformValidator.BlacklistedValidatorCategories
        {
            get { return m_BlackList; }
        }

       public void ValidateDataModel(Task.BuildScadaBundleParameters parameters)
        {               
            // The table set is shared through this workspace key and guarded by the lock returned
            // with it; if the key is absent an empty set is created and the loop below does
            // nothing.
            var dpTables = parameters.Workspace.GetCreateWorkItem("RALROVO.SharkPLC.IDE.Definitions.Tasks.ScadaExportTask.WorkSpaceKeys.DpTables", () => new HashSet<DpTableTemplate>(), out var wiLock);
            DpTableTemplate[] copyDpTables;
            // Copying under the lock lets validation run without holding it, so writers to the set
            // are not blocked and cannot change the collection during iteration.
            lock (wiLock)
            {
                copyDpTables = dpTables.ToArray();
            }
            foreach (var dpTable in copyDpTables)
            {
                // The build parameters go in the first position, where the editor path passes a
                // ValidationResultEmitter.
                DataPointTableValidationHelpers.GenericDataPointTableValidation(parameters, parameters.TargetDevice, parameters.DeployPlatform, dpTable);
            }           
        }

        IDisposable IDeployPlatformValidator.AttachToEditor(IDeployPlatformSensitiveEditor editor, Item targetDevice, DeployPlatform platform,
            ObservableDictionary<string, ValidationResult> validationDictionary)
        {
            // No editor attachment is made; callers receive null instead of a disposable.
            return null;
        }

        async void IDeployPlatformValidator.ValidateDataModel(IDeployPlatformSensitiveEditor editor, DeployPlatformRegistration platform, Item targetDevice)
        {
            // Results are cleared before the await, so stale entries disappear even before the
            // checks below run.
            ValidationResultEmitter.ClearValidationResults();

            await CommandContext.Current.AttachConfigureAwait();

            // The two type checks are independent; an editor that matches neither gets only the
            // clearing above.
            if (editor is DataPointTableEditor dataPointTableView)
            {
                var dpt = dataPointTableView.WrappedItem;
                dpt.ClearErrorsAndWarnings();
                // Results are logged under the SCADA category and tied to the device and to the
                // table's parent item.
                var validationResultEmitter = new ValidationResultEmitter(targetDevice, dpt.ParentItem, LogCategory);
                DataPointTableValidationHelpers.GenericDataPointTableValidation(validationResultEmitter, targetDevice, platform, dpt);
            }

            if (editor is HmiGraphicTemplateEditorView graphicalTemplateView)
            {
                    var graphicalTemplate = graphicalTemplateView.WrappedItem;
                graphicalTemplate.ClearErrorsAndWarnings();
                var validationResultEmitter = new ValidationResultEmitter(targetDevice, graphicalTemplate.ParentItem, LogCategory);
                ValidateSchemaImpl(validationResultEmitter, targetDevice, platform, graphicalTemplateView);
            }
        }

        private void ValidateSchemaImpl(IValidationResultEmitter output, Item targetDevice, DeployPlatformRegistration platform, HmiGraphicTemplateEditorView editor)
        {
            var capabilities = TerminalProperties.HwCapabilities.Get(targetDevice);
            var capsKey = DeployPlatformsManager.Current.GetCapsKey(platform.Platform, DeployPlatformsHmiGraphicEditor.DisplayPlatform);

            // Only pages whose Visible property is set are checked; hidden pages skip both the
            // shared page checks and the gadget scan.
            var enabledPages = editor.Pages.OfType<IGraphicEditorPageView>().Where(pageView => GraphicEditorPageBaseProperties.VisibleProperty.Get(pageView.WrappedItem)).ToArray();

            GraphicalTemplateValidationHelpers.GraphicalPagesDataModelValidationImplementation(output, targetDevice, platform, enabledPages, capabilities);

            foreach (var pageView in enabledPages)
            {
                // Non-graphic pages still go through the shared page check but have no gadgets
                // scanned.
                if (pageView is IGraphicEditorGraphicPageView graphicalPage)
                    foreach (IGraphicGadgetView item in graphicalPage.AllGadgets)
                    {
                        var gadget = item.WrappedItem;
                        if (!IsSupportedSchemaGadget(gadget))
                        {
                            // When the gadget has no definition the name is null, and the message
                            // is formatted with null.
                            var warning = ValidationResult.CreateWarning(SH.Format(HmiTemplateValidationErrors.UnsupportedGadget, gadget.GadgetDefinition?.Name));
                            GraphicalTemplateValidationHelpers.EmitGadgetValidationResult(output, gadget, warning);
                        }
                    }
            }
        }

        /// <summary>
        /// Built once for the type from the definitions' TypeIds; a gadget is supported only when
        /// its TypeId matches one of these.
        /// </summary>
        private static readonly HashSet<string> m_SupportedGraphicalGadgets = new HmiGraphicGadgetBaseDefinition[]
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
            HmiGraphicGadgetDefinitions.SliderGadget
        }.Select(g => g.TypeId).ToHashSet();

        /// <summary>
        /// Derived validators can override this to change which gadgets count as supported.
        /// </summary>
        protected virtual bool IsSupportedSchemaGadget(GadgetBase gadget)
        {
            return m_SupportedGraphicalGadgets.Contains(gadget.TypeId);
        }

        public void ValidateSchemaDataModel(IValidationResultEmitter output, Task.BuildScadaBundleParameters parameters, HmiGraphicTemplate template, HmiGraphicTemplateEditorView editorView)
        {          
            // The checks use the editor view's pages and the device and platform taken from the
            // build parameters.
            ValidateSchemaImpl(output, parameters.TargetDevice, parameters.DeployPlatform, editorView);
        }

        public void ValidateSchemaExportModel(IValidationResultEmitter output, Task.BuildScadaBundleParameters parameters, HmiGraphicTemplate template, HmiGraphicTemplateEditorView editorView)
        {
            // Uses the same visibility filter as the schema check, but only the export-model page
            // validation runs, with no capability lookup or gadget scan.
            var enabledPages = editorView.Pages.OfType<IGraphicEditorPageView>().Where(pageView => GraphicEditorPageBaseProperties.VisibleProperty.Get(pageView.WrappedItem)).ToArray();

            GraphicalTemplateValidationHelpers.GraphicalPagesExportModelValidationImplementation(output, parameters.TargetDevice, parameters.DeployPlatform, enabledPages);
        }
    }
}
