/*
 * Extension strings, without a leading dot, for solution, project and code unit files, modem
 * profiles, and simple and compound hardware definitions.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class FileExtensions
    {
        public const string SolutionExtension = "ssn";
        public const string ProjectExtension = "spr";
        public const string CodeUnitExtension = "scu";
		public const string ModemProfileExtension = "modem";
		public const string HwDefinitionExtension = "hw";
		public const string CompoundHwDefinitionExtension = "chw";
    }
}
