/*
 * Holds the running state of one task inside a bundle: its definition, the underlying Task and the
 * owning TaskBundle. Its progress properties raise change notifications, which the bundle
 * aggregates into its own status. A thread-static field points at the instance running on the
 * current thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RALROVO.Core.Utility;
using RALROVO.Core.Extensions;
using System.Diagnostics;

namespace RALROVO.ApplicationModel.Infrastructure
{
    public class TaskInstance : PropertyChangedNotifierBase, IActivityContextAware
    {
        /// <summary>
        /// Each thread sees its own value, which is null on any thread where it has not been set.
        /// </summary>
        [ThreadStatic]
        internal static TaskInstance CurrentInternal;
        public static TaskInstance Current { get { return CurrentInternal; } }
        /// <summary>(375's certificate download reads its cancellation from it): the bundle of the task running on this thread.</summary>
        public static TaskBundle CurrentBundle { get { return CurrentInternal?.ParentBundle; } }
        /// <summary>
        /// Stopwatch timestamp from which ElapsedTime is measured.
        /// </summary>
        internal long m_StartTime;

        public IEnumerable<ActivityContextBase> Contexts
        {
            get
            {
                // Shares the parent bundle's contexts, which include the bundle context once Start
                // has appended it.
                return ParentBundle.Contexts;
            }
        }


        public readonly TaskDefinitionBase Definition;
        public readonly Task<Option<Object>> Task;
        public readonly TaskBundle ParentBundle;

        private string m_OperationStatus;
        public string OperationStatus
        {
            get { return m_OperationStatus; }
            set { DoPropertyChange(ref m_OperationStatus, "OperationStatus", value); }
        }


        private double m_CStatus = 0.0;
        public double CompletionStatus
        {
            get { return m_CStatus; }
            set { DoPropertyChange(ref m_CStatus, "CompletionStatus", value); }
        }

        private TaskOperationResult? m_OperationResult;
        public TaskOperationResult? OperationResult
        {
            get { return m_OperationResult; }
            // Write-once, like the bundle's OperationResult: after the first non-null value, later
            // assignments are ignored.
            set { if (!m_OperationResult.HasValue) DoPropertyChange(ref m_OperationResult, "OperationResult", value); }
        }

        public double ElapsedTime
        {
            get
            {
                // Seconds since m_StartTime. Example: a timestamp difference of 25,000,000 at a
                // Frequency of 10,000,000 gives 2.5.
                return (Stopwatch.GetTimestamp() - m_StartTime) / ((double)Stopwatch.Frequency);
            }
        }

        internal TaskInstance(TaskBundle bundle, TaskDefinitionBase definition, Task<Option<Object>> task)
        {
            this.Definition = definition;
            this.Task = task;
            ParentBundle = bundle;
        }

        /// For debug purposes only.
        public override string ToString()
        {
            return "TaskInst[" + Definition.Id + "]";
        }

    }
}
