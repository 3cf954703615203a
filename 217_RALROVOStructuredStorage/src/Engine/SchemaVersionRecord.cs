/*
 * Value type that pairs a SchemaVersionKey with an unsigned 64-bit Id.
 */
using System;
using RALROVO.StructuredStorage.Shared;

namespace RALROVO.StructuredStorage.Engine {
    struct SchemaVersionRecord {
        public SchemaVersionKey VersionKey;
        public UInt64 Id;
    }
}
