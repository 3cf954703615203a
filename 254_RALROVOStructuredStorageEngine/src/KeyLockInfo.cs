/*
 * Plain mutable data holder for one lock's database identity, timing, optional identifiers and a
 * completion callback, with no behavior of its own.
 */
using System;
using RALROVO.Core.Logging;

namespace RALROVO.StructuredStorage.Engine
{
    public class KeyLockInfo
    {
        public long? RootLockId;
        public DateTime CreatedAt;
        public DateTime LastActivityAt;
        public string DatabaseName;
        public Guid DatabaseToken;
        public Guid? ProjectId;
        public Action<string, Guid, LogScope> AutoCmdDone;
    }
}
