/*
 * Value type pairing a SchemaVersionKey with an unsigned 64-bit Id.
 */
using RALROVO.StructuredStorage.Shared;

namespace RALROVO.StructuredStorage.Engine
{
    public struct SchemaVersionRecord
    {
        public SchemaVersionKey VersionKey;
        public ulong Id;
    }
}
