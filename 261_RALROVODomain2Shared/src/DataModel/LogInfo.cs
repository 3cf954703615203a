/*
 * Describes one audit log entry: who ran which kind of operation on which scope, its result, the
 * application and free-form data, stamped with a time.
 */
using RALROVO.Domain2.Shared.Exception;
using System;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class LogInfo : KVDataBase<LogInfo, LogInfo.LogInfoKeys>
    {
        public enum LogInfoKeys_OperationType : uint
        {
            /// <summary>
            /// Zero is the unset default, which the non-nullable OperationType property holds until
            /// assigned.
            /// </summary>
            Default_Unset = 0,

            READ = 1,
            CREATE = 2,
            UPDATE = 3,
            DELETE = 4,
            AUTH = 5,
            LOGOUT = 6,

            /// <summary>
            /// Request and response markers sit apart from the CRUD and auth codes, at 100 and 101.
            /// </summary>
            START_RECEIVE_REQUEST = 100,
            FINISH_SEND_RESPONSE = 101
        }

        public enum LogInfoKeys_OperationScope : uint
        {
            Default_Unset = 0,

            Domain = 1,
            User = 2,
            Group = 3,
            Permission = 4,
            // The application scope 267's StoreRules names (no context reaches it)
            PMC_APPLICATION = 5
        }


        public enum LogInfoKeys
        {
            Guid = 0,
            IdTimestamp = 1,

            User = 2,
            OperationType = 3,
            OperationScope = 4,
            OperationScopeDetail = 5,
            OperationResult = 6,

            Application = 7,
            LogData = 8,
            LogTime = 9,
        }

        public Nullable<Guid> Guid { get; set; }
        public string IdTimestamp { get; set; }

        public Nullable<Guid> User { get; set; }
        /// <summary>
        /// OperationType, OperationScope and LogTime are non-nullable, so the update-key scan in
        /// the extensions never sees them as null and always lists them.
        /// </summary>
        public LogInfoKeys_OperationType OperationType { get; set; }
        public LogInfoKeys_OperationScope OperationScope { get; set; }
        public string OperationScopeDetail { get; set; }
        public string OperationResult { get; set; }

        public Nullable<uint> Application { get; set; }
        public string LogData { get; set; }
        public DateTime LogTime { get; set; }
    }
}
