using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    /// <summary>
    /// Base interface for text template validators.
    /// </summary>
    public interface ITextTemplateValidator : IDeployPlatformValidator
    {
        /// <summary>
        /// Validate data (ex. method tests, gadget definitions)
        /// </summary>
        /// <param name="parameters">The build parameters.</param>
        void ValidateDataModel(BuildHmiTextTemplateBundleParameters parameters);


        /// <summary>
        /// Validate export model (ex. max hierarchy levels)
        /// </summary>
        /// <param name="parameters">The build parameters.</param>
        void ValidateExportModel(BuildHmiTextTemplateBundleParameters parameters);

        /// <summary>
        /// Validates export (files must exist etc)
        /// </summary>
        /// <param name="parameters">The build parameters.</param>
        void ValidateExportFiles(BuildHmiTextTemplateBundleParameters parameters);
        
    }
}
