/*
 * Extends the module settings with queue timing: the polling interval, the pause after a failed
 * message, the idle limit before a task restart, and the public-config retry interval after a
 * timeout.
 */
namespace RALROVO.NotificationGate.Shared.Config
{
    using System;

    public class QueueConfig : ModuleConfigBase
    {
        public QueueConfig()
        {
            // Units differ: the two ints are milliseconds and seconds, and the rest are TimeSpans.
            // 500 ms means two polls per second.
            QueueRefreshIntervalMs = 500;
            IdleTimeAfterMessageErrorSec = 10;
            MaxQueueTaskIdleTimeToRestart = TimeSpan.FromMinutes(5);
            CheckGetModulePublicConfigIntervalWhenTimeout = TimeSpan.FromMinutes(1);
        }

        public int QueueRefreshIntervalMs { get; set; }

        public int IdleTimeAfterMessageErrorSec { get; set; }

        public TimeSpan MaxQueueTaskIdleTimeToRestart { get; set; }

        public TimeSpan CheckGetModulePublicConfigIntervalWhenTimeout { get; set; }
    }
}
