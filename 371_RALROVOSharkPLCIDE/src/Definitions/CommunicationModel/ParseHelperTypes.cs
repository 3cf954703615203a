using System.Collections.Generic;
using RALROVO.Drivers.SscpParser;

using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.CommunicationModel
{
    /// <summary>
    /// Struct that owns parsed call stack information, including debug information;
    /// </summary>
    struct ParsedStackInformation
    {
        public Drivers.SscpParser.StackInformation RawData;
        public IList<CallStackDebugInfo> ParsedCallStackDebugInfo;

        /// <summary>
        /// Converts each raw stack entry into an element holding its Uid and Offset, keeping stack
        /// order, and resolves debug information for the whole stack from the image in one call.
        /// </summary>
        public ParsedStackInformation(Image sourceImage, StackInformation rawData)
        {
            RawData = rawData;
            CallStackElement[] callStack = new CallStackElement[rawData.CallStack.Count];
            for (int i = 0; i < rawData.CallStack.Count; ++i)
            {
                callStack[i] = new CallStackElement(rawData.CallStack[i].Uid, rawData.CallStack[i].Offset);
            }
            // An empty call stack still queries the image, with an empty array.
            ParsedCallStackDebugInfo = sourceImage.GetDebugInfo(callStack);
        }
    }

    /// <summary>
    /// Struct that help us move whole collections of TaskStatistics with exception state information available;
    /// </summary>
    struct TaskStatisticsWithExceptionStacks
    {
        public RALROVO.Drivers.SscpParser.TaskStatistics Stats;
        /// <summary>
        /// Null when no exception stack was captured for the task.
        /// </summary>
        public ParsedStackInformation? StackInfo;

        public TaskStatisticsWithExceptionStacks(Drivers.SscpParser.TaskStatistics stats, ParsedStackInformation? stackInfo)
        {
            this.Stats = stats;
            this.StackInfo = stackInfo;
        }
    }
}
