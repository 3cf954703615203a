/*
 * Holds the version number of the simple-parser section of the executable image, currently 2.
 */
namespace RALROVO.SharkPLC.IDE.Definitions {
    public static class DeployDefinitionsInt {
        public const byte ExecutableImageSimpleParserSectionVersion = 2;
    }
}
