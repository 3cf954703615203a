/*
 * Base for a logging scope that exposes a token signalling that its operation was aborted.
 */
namespace RALROVO.Core.Logging
{
    using System.Threading;

    public abstract class LogScope
    {
        public abstract CancellationToken OperationAborted { get; }
    }
}
