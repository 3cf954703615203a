/*
 * Carries a server id, an optional data source, the entries to send and the context entries
 * between callers and MessageEncoderDecoder. A passed context list is stored itself, not copied,
 * so later changes to it show in the message; otherwise an empty list is created.
 */
using System.Collections.Generic;
using RALROVO.Core.Platforms;

namespace RALROVO.StatServer.Shared
{
    public class Message
    {
        #region members

        public string ServerId { get; private set; }

        public string DataSource { get; private set; }

        public List<MessageData> MessageData { get; private set; }

        public List<ContextData> ContextData { get; private set; }

        #endregion

        public Message(string serverId)
            : this(serverId, null, null)
        {
        }

        public Message(string serverId, string dataSource)
            : this(serverId, dataSource, null)
        {
        }

        public Message(string serverId, string dataSource, List<ContextData> contextDataList)
        {
            ServerId = serverId;
            DataSource = dataSource;

            MessageData = new List<MessageData>();
            ContextData = contextDataList ?? new List<ContextData>();
        }
    }
}
