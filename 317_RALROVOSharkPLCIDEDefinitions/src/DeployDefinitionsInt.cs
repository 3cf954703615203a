/*
 * Publishes one compile-time byte constant for the executable image version, valued 1.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class DeployDefinitionsInt
    {
        public const byte ExecutableImageIec6205621Version = 1;
    }
}
