/*
 * Gives the file extension, without a dot, used by hardware profile files.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
    public static class FileExtensions
    {
        public const string HwProfilesExtension = "xml";
    }
}
