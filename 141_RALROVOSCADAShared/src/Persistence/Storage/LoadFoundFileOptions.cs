/*
 * Holds one optional time limit, left null when not set.
 */
using System;
namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    public struct LoadFoundFileOptions
    {
        public TimeSpan? Timeout;
    }
}
