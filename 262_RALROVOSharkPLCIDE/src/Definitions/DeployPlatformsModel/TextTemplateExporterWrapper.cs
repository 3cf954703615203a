/*
 * Adapts an HMI text template exporter to the deploy platform exporter interface. Export resolves
 * a template for the device, skips devices without one, and calls SaveTemplate inside an
 * HmiExportOffsetCache scope. A false result or an exception sets an error flag on the parent task
 * parameters instead of propagating, and exceptions are also reported through
 * DeployTask.EmitError.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    public class TextTemplateExporterWrapper : IDeployPlatformExporter
    {
        private static volatile bool m_IsInit;
        private IHmiTemplateExporter m_TemplateExporter;
        private Func<Item, Tuple<HmiTextTemplate, string>> m_TemplateResolver;

        public TextTemplateExporterWrapper(IHmiTemplateExporter templateExporter, Func<Item, Tuple<HmiTextTemplate, string>> templateResolver)
        {
            this.m_TemplateExporter = templateExporter;
            this.m_TemplateResolver = templateResolver;
        }

        public void Export(DeployPlatformRegistration platform, Item device, TaskBundleParameters parentBundleParameters)
        {
            var template = this.m_TemplateResolver(device);

            // A null tuple or template means nothing to export, so it returns without touching the
            // error flag.
            if (template == null || template.Item1 == null)
                return;

            // The flag is static, so Exporters is read once for all instances; the value is
            // discarded and only the read matters.
            if (!m_IsInit)
            {
                _ = HmiGadgetManager.Current.Exporters;
                m_IsInit = true;
            }

            var containsError = false;

            try
            {
                using (new HmiExportOffsetCache())
                {
                    // The negated result becomes the error flag.
                    containsError = !this.m_TemplateExporter.SaveTemplate(template.Item1, device, template.Item2, platform, parentBundleParameters);
                }
            }
            catch (Exception ex)
            {
                DeployTask.EmitError(device, new[] { template.Item1.ParentItem }, SH.Format(GT._("Unhandled exception during HMI Text export: {0}"), ex));
                containsError = true;
            }
            finally
            {
                if (containsError)
                {
                    // Only these two parameter types carry the flag; errors for any other type go
                    // unrecorded here.
                    if (parentBundleParameters is DeployTaskParameters)
                        (parentBundleParameters as DeployTaskParameters).ContainsError = true;

                    if (parentBundleParameters is UploadTaskParameters)
                        (parentBundleParameters as UploadTaskParameters).ContainsError = true;
                }
            }
        }
    }
}
