/*
 * Immutable record of one committed entry: the version it belongs to, whether it holds a value,
 * and the value itself.
 */
using System;

namespace RALROVO.Service.Shared.Cache.Obsolete
{
    public class CacheSingleObjectVersion<T>
    {
        public readonly int Version;
        public readonly bool HasData;
        public readonly T Data;
        public CacheSingleObjectVersion(int version, bool hasData, T data)
        {
            Version = version;
            HasData = hasData;
            Data = data;
        }
    }
}
