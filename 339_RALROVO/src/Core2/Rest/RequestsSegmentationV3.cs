using RALROVO.Core.Rest.Validation;
using Newtonsoft.Json;

namespace RALROVO.Core2.Rest
{
    /// <summary>
    /// Data specifications for input request
    /// </summary>
    public class RequestDataSpecification
    {
        /// <summary>
        /// Request limitations for server to know how to retrieve allocations of data
        /// </summary>

        public RequestLimits Limits { get; set; }

        /// <summary>
        /// Request limitations setting
        /// </summary>
        public class RequestLimits
        {
            /// <summary>
            /// How many most recent data will be retrieved
            /// </summary>
            public int Count { get; set; }
        }
    }

    /// <summary>
    /// Data for query that allow to get internal info about server proccess
    /// </summary>
    public class RequestDiagnostics
    {

    } 

    /// <summary>
    /// Carries server-issued state strings; GlobalResponseV3 returns the same type in its
    /// Segmentation property.
    /// </summary>
    public class RequestResponseSegmentation
    {
        /// <summary>
        /// Hisory request are used for multipartrequest for crregatediff on change like logs, battle eports
        /// Beacause of ticks in both charts and eports is request prefered longer period forinital request anf history request
        /// to be a little bit tollerant to possible different record count on server like one hour of trendshistory could have 60 samples
        /// in one server and 59 samples in annothersserver high and low apreciation.
        /// </summary>
        public string HistoryState { get; set; }


        /// <summary>
        /// State of RALROVO.server is to resolve problem with possible lost route fro nexConn or obsolete pages on multipage request. Data state change with every data change 
        /// </summary>
        public string ServerState { get; set; }
    }
}
