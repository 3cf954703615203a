/*
 * Result structs for the task-returning operations of IHistoryAccess; each bundles the data list
 * with the paging offsets and return code that the synchronous operations deliver through out
 * parameters, so a caller continues paging from the Next fields and checks ReturnCode the same
 * way.
 */
using System.Collections.Generic;

namespace RALROVO.Db.Server.Shared
{
    public struct GetVariableStatsAsyncResult
    {
        public List<VariableStatistics> Data;
        public int NextOffset;
        public string ReturnCode;
    }

    public struct EnsureVariablesResult
    {
        public string ReturnCode;
    }

    public struct GetDataAsyncResult
    {
        public List<MultipleValueRecord> Data;
        public int NextVariableOffset;
        public int NextValueOffset;
        public string ReturnCode;
    }

    public struct GetParticularDataAsyncResult
    {
        public List<MultipleValueRecord> Data;
        public int NextVariableOffset;
        public string ReturnCode;
    }

    public struct GetTransformedDataAsyncResult
    {
        public List<VariableAggregate> Data;
        public int NextVariableOffset;
        public int NextIntervalOffset;
        public string ReturnCode;
    }
}
