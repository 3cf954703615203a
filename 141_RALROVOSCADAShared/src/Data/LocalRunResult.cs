/*
 * Result of one local run; the default reports no output communication error.
 */
namespace RALROVO.SCADA.Shared.Data
{
    public struct LocalRunResult
    {
        public static readonly LocalRunResult Empty = new LocalRunResult();

        public bool CommErrorOnOutputProperty;
    }
}
