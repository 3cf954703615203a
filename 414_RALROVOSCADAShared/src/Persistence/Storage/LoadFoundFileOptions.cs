/*
 * Options for LoadFoundFileAsync; the only field is an optional timeout.
 */
using System;

namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    public struct LoadFoundFileOptions
    {
        public TimeSpan? Timeout;//general option
    }
}
