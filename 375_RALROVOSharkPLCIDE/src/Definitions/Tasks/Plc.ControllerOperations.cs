using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// (written from the HW tools' controller commands, HwToolCommandImpl and the status view): the
    /// one-step controller operations, each a bundle of one task under the key HwToolsTaskMetadata names. Each
    /// logs in with the controller's connection parameters, sends its request and logs out; an SSCP error or a
    /// refused connection is reported on the controller (DeployTask.EmitError) and ends the task Failed.
    /// </summary>
    public static class ControllerOperationTask
    {
        /// <summary>Runs one request on a logged-in client and sets the task's result.</summary>
        internal static bool Run(Item controller, string operation, Action<SharkClient<byte>, byte> request)
        {
            TaskInstance.Current.OperationStatus = operation;
            TaskInstance.Current.CompletionStatus = 0.0;
            SharkClient<byte> client = null;
            byte slaveAddress = 0;
            bool done = false;
            try
            {
                (client, slaveAddress) = ClientHelpers.CreateClientAndLogin(controller, TaskInstance.CurrentBundle.Parameters.CancellationToken);
                request(client, slaveAddress);
                done = true;
            }
            catch (OperationCanceledException)
            {
                TaskInstance.Current.OperationResult = TaskOperationResult.Cancelled;
            }
            catch (SscpErrorException ex)
            {
                DeployTask.EmitError(controller, null, SH.Format(GT._("{0} failed - {1}"), operation, ex.ErrorCode));
            }
            finally
            {
                if (client != null)
                {
                    try { client.Logout(slaveAddress); } catch (SscpErrorException) { }
                    client.Disconnect();
                }
            }
            if (TaskInstance.Current.OperationResult != TaskOperationResult.Cancelled)
                TaskInstance.Current.OperationResult = done ? TaskOperationResult.Succeeded : TaskOperationResult.Failed;
            TaskInstance.Current.CompletionStatus = 100.0;
            return done;
        }
    }

    public static class RebootPlcTask
    {
        public const string BundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.RebootPlcTask";

        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, bool, Tuple<Item, bool>> Bundle = new TaskBundleDefinition<TaskBundleParameters, bool, Tuple<Item, bool>>(BundleKey, BundleKey);

        /// <summary>Without retain data the controller restarts cold.</summary>
        [Task(BundleKey)]
        private static bool RebootPlc(Item controller, bool withoutRetain)
            => ControllerOperationTask.Run(controller, GT._("Rebooting"), (client, address) => client.RebootPlc(address, withoutRetain));
    }

    public static class ResetToFactoryDefaultsTask
    {
        public const string BundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.ResetToFactoryDefaultsTask";

        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, bool, Tuple<Item>> Bundle = new TaskBundleDefinition<TaskBundleParameters, bool, Tuple<Item>>(BundleKey, BundleKey);

        [Task(BundleKey)]
        private static bool ResetToFactoryDefaults(Item controller)
            => ControllerOperationTask.Run(controller, GT._("Resetting to factory defaults"), (client, address) => client.ResetToFactoryDefaults(address));
    }

    public static class CreateBootProjectTask
    {
        public const string BundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.CreateBootProject";

        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, bool, Tuple<Item, byte>> Bundle = new TaskBundleDefinition<TaskBundleParameters, bool, Tuple<Item, byte>>(BundleKey, BundleKey);

        [Task(BundleKey)]
        private static bool CreateBootProject(Item controller, byte area)
            => ControllerOperationTask.Run(controller, GT._("Creating boot project"), (client, address) => client.CreateBootProject(address, area));
    }

    public static class TimeSetupTask
    {
        public const string BundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.TimeSetupTask";

        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, bool, Tuple<Item, bool, DateTime>> Bundle = new TaskBundleDefinition<TaskBundleParameters, bool, Tuple<Item, bool, DateTime>>(BundleKey, BundleKey);

        /// <summary>Sets the controller's clock to the time given in UTC (utc) or in the controller's local time.</summary>
        [Task(BundleKey)]
        private static bool TimeSetup(Item controller, bool utc, DateTime time)
            => ControllerOperationTask.Run(controller, GT._("Setting time"), (client, address) => client.SetPlcRtc(address, time, utc));
    }

    /// <summary>
    /// The controller's alarm log, the file /sys/alarmlog: records of the time (ticks, UTC), the alarm's
    /// variable uid and offset, its state (UInt32 each, big-endian) and three texts (identification, client
    /// identification, note: a length byte and UTF-8), one after another (a layout chosen here, no part gives it).
    /// </summary>
    public static class DownloadAlarmLogTask
    {
        public const string BundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.DownloadAlarmLogTask";
        public const string FileName = "/sys/alarmlog";

        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, AlarmLogItem[], Tuple<Item>> Bundle = new TaskBundleDefinition<TaskBundleParameters, AlarmLogItem[], Tuple<Item>>(BundleKey, BundleKey);

        [Task(BundleKey)]
        private static AlarmLogItem[] DownloadAlarmLog(Item controller)
        {
            AlarmLogItem[] items = null;
            ControllerOperationTask.Run(controller, GT._("Downloading alarm log"), (client, address) =>
            {
                using (var stream = new MemoryStream())
                {
                    if (!client.ReceiveData(address, FileName, stream, TaskInstance.CurrentBundle.Parameters.CancellationToken))
                        throw new SscpErrorException(ErrorCodes.InvalidCrc);
                    items = Parse(stream.ToArray());
                }
            });
            return items;
        }

        public static AlarmLogItem[] Parse(byte[] data)
        {
            var items = new List<AlarmLogItem>();
            int at = 0;
            while (at < data.Length)
            {
                var item = new AlarmLogItem
                {
                    Timestamp = new DateTime((long)BEConverter.GetUint64FromBuffer(data, at), DateTimeKind.Utc),
                    CommUid = BEConverter.GetUint32FromBuffer(data, at + 8),
                    Offset = BEConverter.GetUint32FromBuffer(data, at + 12),
                    State = BEConverter.GetUint32FromBuffer(data, at + 16),
                };
                at += 20;
                item.Identification = ReadText(data, ref at);
                item.ClientIdentification = ReadText(data, ref at);
                item.Note = ReadText(data, ref at);
                items.Add(item);
            }
            return items.ToArray();
        }

        static string ReadText(byte[] data, ref int at)
        {
            int length = data[at];
            var text = Encoding.UTF8.GetString(data, at + 1, length);
            at += 1 + length;
            return text;
        }
    }

    /// <summary>
    /// The controller's system log from the given level up: the text file /sys/log/&lt;level number&gt; (the
    /// controller filters it; a name chosen here), with the controller's UTC time of the download.
    /// </summary>
    public static class DownloadSystemLogTask
    {
        public const string BundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.DownloadSystemLogTask";

        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, Tuple<string, DateTime>, Tuple<Item, LogLevel>> Bundle = new TaskBundleDefinition<TaskBundleParameters, Tuple<string, DateTime>, Tuple<Item, LogLevel>>(BundleKey, BundleKey);

        [Task(BundleKey)]
        private static Tuple<string, DateTime> DownloadSystemLog(Item controller, LogLevel level)
        {
            Tuple<string, DateTime> log = null;
            ControllerOperationTask.Run(controller, GT._("Downloading system log"), (client, address) =>
            {
                using (var stream = new MemoryStream())
                {
                    if (!client.ReceiveData(address, "/sys/log/" + (int)level, stream, TaskInstance.CurrentBundle.Parameters.CancellationToken))
                        throw new SscpErrorException(ErrorCodes.InvalidCrc);
                    log = Tuple.Create(Encoding.UTF8.GetString(stream.ToArray()), client.GetPlcUtcRtc(address));
                }
            });
            return log;
        }
    }
}
