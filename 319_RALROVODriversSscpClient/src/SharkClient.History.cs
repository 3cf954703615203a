using System;
using System.Collections.Generic;
using RALROVO.Drivers.SscpParser;

namespace RALROVO.Drivers.SscpClient
{
    // The history read of the IDE's history download (330's DownloadHistoryLog), written from that caller over
    // 334's request (CreateReadHistoryMessage) and answer (ProcessReadHistoryMessage, the answer's raw data). No part
    // shows how that data splits: the layout is chosen here, and the tests' SSCP peer writes it.
    public abstract partial class SharkClient<T>
    {
        /// <summary>
        /// Reads the records of the history variables from fromUtc to toUtc into history (made when null), by time
        /// and uid, and notes per uid the newest time read (MaximalTimeStamp) and the device's next offset (0: no
        /// more records in the range). The answer's data holds, for each variable asked for in its order: uid,
        /// next offset (UInt32 each), record count (UInt16), then each record: time (Int64 UTC ticks), value length
        /// (byte) and the value's bytes (network order, as the variable's type). An error answer surfaces as
        /// SscpErrorException.
        /// </summary>
        public bool ReadHistory(T header, DateTime fromUtc, DateTime toUtc, HistoryVariableDefinition[] variables, ref HistoryCollections history)
        {
            byte[] data;
            lock (m_Lock)
            {
                var parser = Exchange(header, p => p.CreateReadHistoryMessage(m_DataBuffer, 0, fromUtc, toUtc, variables));
                if (!parser.ProcessReadHistoryMessage(m_DataBuffer, 0, out data))
                    return false;
            }

            history = history ?? new HistoryCollections();
            int at = 0;
            while (at + 10 <= data.Length)
            {
                uint uid = BEConverter.GetUint32FromBuffer(data, at);
                history.NextOffsetMap[uid] = BEConverter.GetUint32FromBuffer(data, at + 4);
                int count = BEConverter.GetUint16FromBuffer(data, at + 8);
                at += 10;
                for (int i = 0; i < count; i++)
                {
                    var time = DateTime.SpecifyKind(BEConverter.GetDateTimeFromBuffer(data, at), DateTimeKind.Utc);
                    var value = new byte[data[at + 8]];
                    Array.Copy(data, at + 9, value, 0, value.Length);
                    at += 9 + value.Length;

                    if (!history.TryGetValue(time, out var values))
                        history[time] = values = new Dictionary<uint, byte[]>();
                    values[uid] = value;
                    if (!history.MaximalTimeStamp.TryGetValue(uid, out var newest) || newest < time)
                        history.MaximalTimeStamp[uid] = time;
                }
            }
            return true;
        }
    }
}
