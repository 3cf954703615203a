using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Drivers.SscpParser;

namespace RALROVO.Drivers.SscpClient
{
    /// <summary>
    /// The progress of a read or write of variables split into several requests: the part of the
    /// variables and of their bytes done, in percent (the debug engine's retrieval and upload, 371).
    /// </summary>
    public delegate void OperationProgressReadOrWriteDelegate(object sender, double percentCount, double percentSize);

    /// <summary>
    /// How the project on a device stands to the local one (371's retrieval, upload and controller state).
    /// The order counts: a status up to VersionNotSpecifiedRuntimeCompatible may be read, one up to Empty written;
    /// an unset value (Empty) shows as not available. The values are chosen here.
    /// </summary>
    public enum RemoteProjectStatus
    {
        Same = -2,
        VersionNotSpecifiedRuntimeCompatible = -1,
        Empty = 0,
        LocalNewer = 1,
        LocalOlder = 2,
        Different = 3,
        LocalImageIncorrect = 4,
        // the device's side of the same comparison (371's project state)
        RemoteOlder = LocalNewer,
        RemoteNewer = LocalOlder,
    }

    // The requests of the IDE's debug engine (371), written from its callers over 334's messages: the start
    // and stop of the PLC application (system commands), the debugger's and alarms' commands, reads and writes of variables split
    // to the device's data size with their progress, and the project status from what the login answered.
    public abstract partial class SharkClient<T>
    {
        /// <summary>
        /// Raised after each request of ReadVariables/WriteVariables.
        /// </summary>
        public event OperationProgressReadOrWriteDelegate OperationProgressReadOrWrite;

        /// <summary>
        /// Starts the PLC application (SystemCommand.StartPlcApplication). The parameter is the run mode, then a
        /// byte of flags in the callers' order, bit 0 upwards: clear the flash variables, cold start. No part shows
        /// the layout: it is chosen here, as AcceptNewImageV3's. An error answer surfaces as SscpErrorException.
        /// </summary>
        public bool StartPlcApplication(T header, RunMode runMode, bool clearFlashVariables, bool coldStart)
        {
            byte[] parameter = { (byte)runMode, (byte)((clearFlashVariables ? 1 : 0) | (coldStart ? 2 : 0)) };
            lock (m_Lock)
            {
                var parser = Exchange(header, p => p.CreateExecuteSystemCommandMessage(m_DataBuffer, 0, SystemCommand.StartPlcApplication, null, parameter));
                return parser.ProcessExecuteSystemCommandMessage(m_DataBuffer, 0);
            }
        }

        /// <summary>
        /// Stops the PLC application (SystemCommand.StopPlcApplication, no parameter).
        /// </summary>
        public bool StopPlcApplication(T header)
        {
            lock (m_Lock)
            {
                var parser = ExchangeSystemCommand(header, SystemCommand.StopPlcApplication, null);
                return parser.ProcessExecuteSystemCommandMessage(m_DataBuffer, 0);
            }
        }

        /// <summary>
        /// Sends a debugger command for the tasks of the mask (none: 0), with the section and offset to stop at
        /// for a step.
        /// </summary>
        public bool ExecuteDebugCommand(T header, DebugCommand command, uint taskMask = 0, uint nextUid = 0, uint nextOffset = 0)
        {
            lock (m_Lock)
            {
                var parser = Exchange(header, p => p.CreateDebugCommandMessage(m_DataBuffer, 0, command, taskMask, nextUid, nextOffset));
                return parser.ProcessDebugCommandMessage(m_DataBuffer, 0);
            }
        }

        /// <summary>
        /// Acknowledges or resets alarms (the variable and offset of each), in the name of the client.
        /// </summary>
        public bool AlarmCommand(T header, IEnumerable<AlarmCommandDefinition> alarms, string clientIdentification, string note)
        {
            lock (m_Lock)
            {
                var parser = Exchange(header, p => p.CreateAlarmCommandMessage(m_DataBuffer, 0, ValueTransferFlags.GetAllValues, alarms, clientIdentification, note));
                return parser.ProcessAlarmCommand(m_DataBuffer, 0);
            }
        }

        /// <summary>
        /// Compares the project the device reported at login (its image guid and unique id, the build time)
        /// with the local image's: no project there gives Empty, no local image LocalImageIncorrect, another
        /// project Different, an unreported build VersionNotSpecifiedRuntimeCompatible, else Same or which is newer.
        /// </summary>
        public RemoteProjectStatus GetRemoteProjectStatus(T header, Guid imageGuid, uint imageUniqueId)
        {
            var parser = GetOrCreateParser(header);
            if (parser.RemoteImageGuid == Guid.Empty)
                return RemoteProjectStatus.Empty;
            if (imageGuid == Guid.Empty)
                return RemoteProjectStatus.LocalImageIncorrect;
            if (parser.RemoteImageGuid != imageGuid)
                return RemoteProjectStatus.Different;
            if (parser.RemoteImageUniqueId == 0)
                return RemoteProjectStatus.VersionNotSpecifiedRuntimeCompatible;
            if (parser.RemoteImageUniqueId == imageUniqueId)
                return RemoteProjectStatus.Same;
            return imageUniqueId > parser.RemoteImageUniqueId ? RemoteProjectStatus.LocalNewer : RemoteProjectStatus.LocalOlder;
        }

        /// <summary>
        /// Reads the variables in as few requests as the device's data size allows (the task id is sent when
        /// given), raising OperationProgressReadOrWrite after each; the values come in the variables' order.
        /// </summary>
        public IList<RawHiLoValue> ReadVariables(T header, ValueTransferFlags flags, byte taskId, IList<VariableDefinition> variables, out DateTime timestamp)
        {
            var result = new List<RawHiLoValue>(variables.Count);
            timestamp = DateTime.UtcNow;
            if (taskId != 0)
                flags |= ValueTransferFlags.TaskIdPresent;
            lock (m_Lock)
            {
                foreach (var part in SplitToDataSize(header, variables, x => 12 + (int)x.Length))
                {
                    var parser = Exchange(header, p => p.CreateReadVariablesDirectlyMessage(m_DataBuffer, 0, flags, taskId, part));
                    parser.ProcessReadVariablesDirectly(m_DataBuffer, 0, flags, part, out timestamp, out var values);
                    result.AddRange(values);
                    RaiseProgress(result.Count, variables.Count, result.Sum(x => (long)x.VariableItem.Length), variables.Sum(x => (long)x.Length));
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the values in as few requests as the device's data size allows (the task id is sent when given),
        /// raising OperationProgressReadOrWrite after each.
        /// </summary>
        public bool WriteVariables(T header, ValueTransferFlags flags, byte taskId, IList<RawHiLoValue> values)
        {
            if (taskId != 0)
                flags |= ValueTransferFlags.TaskIdPresent;
            int done = 0;
            long doneBytes = 0, allBytes = values.Sum(x => (long)x.Data.Length);
            lock (m_Lock)
            {
                foreach (var part in SplitToDataSize(header, values, x => 12 + x.Data.Length))
                {
                    var parser = Exchange(header, p => p.CreateWriteVariablesDirectlyMessage(m_DataBuffer, 0, flags, taskId, part));
                    parser.ProcessWriteVariablesDirectly(m_DataBuffer, 0);
                    done += part.Count;
                    doneBytes += part.Sum(x => (long)x.Data.Length);
                    RaiseProgress(done, values.Count, doneBytes, allBytes);
                }
            }
            return true;
        }

        private void RaiseProgress(int done, int count, long doneBytes, long allBytes)
        {
            OperationProgressReadOrWrite?.Invoke(this, count == 0 ? 100 : done * 100.0 / count, allBytes == 0 ? 100 : doneBytes * 100.0 / allBytes);
        }

        /// <summary>
        /// Cuts the items into runs whose sizes (an item's request and answer bytes) fit the data size the device
        /// answered at login (the client's own before that); an item larger than that goes alone.
        /// </summary>
        private IEnumerable<List<TItem>> SplitToDataSize<TItem>(T header, IList<TItem> items, Func<TItem, int> size)
        {
            var parser = GetOrCreateParser(header);
            int limit = (parser.MaxServerDataSize > 0 ? Math.Min(parser.MaxServerDataSize, parser.MaxClientDataSize) : parser.MaxClientDataSize) - 16;
            var part = new List<TItem>();
            int used = 0;
            foreach (var item in items)
            {
                if (part.Count > 0 && used + size(item) > limit)
                {
                    yield return part;
                    part = new List<TItem>();
                    used = 0;
                }
                part.Add(item);
                used += size(item);
            }
            if (part.Count > 0)
                yield return part;
        }
    }
}
