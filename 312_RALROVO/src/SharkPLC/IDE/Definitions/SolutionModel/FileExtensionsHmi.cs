/*
 * Extensions for HMI project and user dataset files, written without leading dots.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class FileExtensionsHmi
    {
        public const string HmiProjectExtension = "hmiproj";
        public const string HmiUserDatasetExtension = "dataset";
    }
}
