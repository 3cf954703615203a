/*
 * Runs one graphic template build as a task bundle for a device and folds any failure into the
 * parent deploy or upload parameters. Export resolves the template through injected functions and
 * returns quietly when there is none. Otherwise it builds the bundle from CreateExportParameters,
 * links it to the current bundle if there is one, then starts it and waits for it. An error comes
 * from either the parameters' ContainsError flag or any exception, and parameters that were
 * created are disposed on every path.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.IO;

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Nt;


using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel.Bundling;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

using RALROVO.SharkPLC.IDE.Solution;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;


namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    public class GraphicalTaskBundleExporter : IDeployPlatformExporter
    {
        private TaskBundleDefinition<BuildHmiGraphicTemplateBundleParameters> m_Bundle;
        private Func<Item, HmiGraphicTemplate> m_TemplateResolver;
        private Func<Item, DirectoryInfo> m_WorkingDirectoryResolver;
        private Func<Item, FileInfo> m_ResultFileResolver;

        public GraphicalTaskBundleExporter(
            TaskBundleDefinition<BuildHmiGraphicTemplateBundleParameters> bundle
            , Func<Item, HmiGraphicTemplate> templateResolver
            , Func<Item, DirectoryInfo> workingDirectoryResolver
            , Func<Item, FileInfo> resultFileResolver
            )
        {
            m_Bundle = bundle;
            m_TemplateResolver = templateResolver;
            m_WorkingDirectoryResolver = workingDirectoryResolver;
            m_ResultFileResolver = resultFileResolver;
        }

        /// <summary>
        /// Override point for subclasses that need extra data on the parameters; the default copies
        /// the working directory and result file, and either may be null.
        /// </summary>
        protected virtual BuildHmiGraphicTemplateBundleParameters CreateExportParameters(
            Item device,
            HmiGraphicTemplate template,
            DirectoryInfo workingDirectory,
            FileInfo resultFile,
            DeployPlatformRegistration platform,
            TaskBundleParameters parentParameters
            )
        {
            return new BuildHmiGraphicTemplateBundleParameters(
            device, template, platform, parentParameters)
            {
                WorkingDirectory = workingDirectory,
                ResultFile = resultFile,
            };
        }


        /// <summary>
        /// Synchronous: Join makes the call return only after the nested bundle has finished.
        /// </summary>
        public void Export(DeployPlatformRegistration platform, Item device, TaskBundleParameters parentParameters)
        {
            var template = m_TemplateResolver(device);
            if (template == null)
                return;

            // The directory and file resolvers are optional and give null when unset, while the
            // template resolver is always invoked.
            var workingDir = m_WorkingDirectoryResolver != null ? m_WorkingDirectoryResolver.Invoke(device) : null;
            var resultFile = m_ResultFileResolver != null ? m_ResultFileResolver.Invoke(device) : null;

            var containsError = false;
            BuildHmiGraphicTemplateBundleParameters parameters = null;
            try
            {
                parameters = CreateExportParameters(device, template, workingDir, resultFile, platform, parentParameters);
                var task = m_Bundle.Build(parameters);
                // Inside another task this registers the nested bundle with the enclosing one;
                // outside a task it is skipped.
                if (TaskInstance.CurrentBundle != null)
                    TaskInstance.CurrentBundle.TrackOtherBundle(task);
                task.Start();
                task.Join();
                // Read after Join, so the flag reflects the finished build.
                containsError = parameters.ContainsError;
            }
            catch (Exception ex)
            {
                // template is non-null here because the null case returned earlier. The exception
                // is reported against its parent item and not rethrown, so the caller continues.
                DeployTask.EmitError(device, new[] { template.ParentItem }, GT.@_("Unhandled exception during HMI Graphic export: {0}").Format(ex));
                containsError = true;
            }
            finally
            {

                if (containsError)
                {
                    // Only these two parent parameter types receive the flag; other types are left
                    // unchanged.
                    if (parentParameters is DeployTaskParameters)
                        (parentParameters as DeployTaskParameters).ContainsError = true;
                    if (parentParameters is UploadTaskParameters)
                        (parentParameters as UploadTaskParameters).ContainsError = true;
                }

                // parameters stays null if CreateExportParameters throws, hence the check.
                if (parameters != null)
                    parameters.Dispose();
            }
        }
    }
}
