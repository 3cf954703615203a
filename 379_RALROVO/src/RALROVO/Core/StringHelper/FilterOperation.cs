using RALROVO.Core.Multithreading;

namespace RALROVO.Core.StringHelper
{
    /// <summary>
    /// Logicka operace
    /// </summary>
    internal enum FilterOperation
    {
        /// <summary>
        /// All conditions must match.
        /// </summary>
        AND,
        /// <summary>
        /// At least one condition must match.
        /// </summary>
        OR
    }
}
