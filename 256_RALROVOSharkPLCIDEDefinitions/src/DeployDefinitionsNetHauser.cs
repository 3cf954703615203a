/*
 * Holds the section version constant for the Hauser net driver.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class DeployDefinitionsNetHauser
    {
        public const byte ExecutableImageNetDriverHauserSectionVersion = 1;
    }
}
