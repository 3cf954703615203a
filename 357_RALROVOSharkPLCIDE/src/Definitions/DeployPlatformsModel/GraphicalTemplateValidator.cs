using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    /// <summary>
    /// Deployment hooks for a graphic template bundle, one per validation stage, all taking the
    /// same build parameters.
    /// </summary>
    public interface IGraphicalTemplateValidator : IDeployPlatformValidator
    {
        /// <summary>
        /// Checks validity of the document data model considering its dependences and platform specific features.
        /// </summary>
        /// <param name="parameters">Parameters to be validated.</param>
        void ValidateDataModel(BuildHmiGraphicTemplateBundleParameters parameters);

        /// <summary>
        /// Checks validity of the document export model considering its dependences and platform specific features.
        /// </summary>
        /// <param name="parameters">Parameters to be validated.</param>
        void ValidateExportModel(BuildHmiGraphicTemplateBundleParameters parameters);

        /// <summary>
        /// Checks validity of the document export files considering its dependences and platform specific features.
        /// </summary>
        /// <param name="parameters">Parameters to be validated.</param>
        void ValidateExportFiles(BuildHmiGraphicTemplateBundleParameters parameters);

        /// <summary>
        /// Checks validity of the document connections considering its dependences and platform specific features.
        /// </summary>
        /// <param name="parameters">Parameters to be validated.</param>
        void ValidateConnections(BuildHmiGraphicTemplateBundleParameters parameters);
    }

    /// <summary>
    /// Keys under which validators report the page count and gadget count of a template.
    /// </summary>
    public static class ValidationResultKeysHmiGraphicEditor
    {
        public const string PageCountKey = "Some.Namespace.PageCount";
        public const string GadgetCountKey = "Some.Namespace.GadgetCount";
    }
}
