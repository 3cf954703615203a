/*
 * Options for LoadFileAsync; by default MetadataOnly is false and Timeout is null.
 */
using System;

namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    public struct LoadFileOptions
    {
        public bool MetadataOnly;
        public TimeSpan? Timeout;//general option
    }
}
