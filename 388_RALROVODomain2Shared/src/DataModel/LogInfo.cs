/*
 * Represents one log record as a key/value entity: who did what operation, on which scope, with
 * what result and when. KVDataBase loads and emits it by matching each LogInfoKeys name to the
 * property of the same name.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Functions;
using System;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class LogInfo : KVDataBase<LogInfo,LogInfo.LogInfoKeys>
    {

        /// <summary>
        /// Written out as numbers in text, for example START_RECEIVE_REQUEST as "100" and
        /// FINISH_SEND_RESPONSE as "101".
        /// </summary>
        public enum LogInfoKeys_OperationType : uint
        {
          Default_Unset = 0x00,
          READ = 0x01,
          CREATE = 0x02,
          UPDATE = 0x03,
          DELETE = 0x04,
          AUTH = 0x05,

          LOGOUT = 0x06,
          START_RECEIVE_REQUEST = 0x64,
          FINISH_SEND_RESPONSE = 0x65,
          
        }

        public enum LogInfoKeys_OperationScope : uint
        {
            Default_Unset = 0x00,
          Domain = 0x01,
          User = 0x02,
          Group = 0x03,
          Permission = 0x04
        }

        public enum LogInfoKeys
        {
            Guid,
            IdTimestamp,

            User,
            OperationType,
            OperationScope,
            OperationScopeDetail,
            OperationResult,
            Application,
            LogData,
            LogTime
        }

        public Guid? Guid { get; set; }
        public String IdTimestamp { get; set; }

        public Guid? User { get; set; }
        /// <summary>
        /// OperationType, OperationScope and LogTime are not nullable, so a null incoming value for
        /// them ends in the "Key is not nullable" error.
        /// </summary>
        public LogInfoKeys_OperationType OperationType { get; set; }
        public LogInfoKeys_OperationScope OperationScope { get; set; }
        public String OperationScopeDetail { get; set; }
        public String OperationResult { get; set; }
        public UInt32? Application { get; set; }
        public String LogData { get; set; }
        public DateTime LogTime { get; set; }
    }
}
