/*
 * Holds one controller task's cycle statistics as change-notifying properties, along with an
 * observable list of its interrupted states. Update copies the statistics from a source instance,
 * then merges the interrupted-state list through Updater.UpdateList, rebuilding each entry so it
 * is tied to this task's controller.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
    public class TaskStateModel : PropertyChangedNotifierBase, IUpdatable<TaskStateModel>
    {
        /// <summary>
        /// Resolved through Controller, which yields null when no reference is held.
        /// </summary>
        private readonly ItemReference m_Controller;

        private String m_TaskName;
        private int m_TaskNumber;
        private bool m_IsPaused;
        private Int64 m_CycleCount;
        private TimeSpan m_AvgCycleDuration;
        private TimeSpan m_MaxCycleDuration;
        private TimeSpan m_MinCycleDuration;
        private TimeSpan m_LastCycleDuration;

        public Item Controller { get { return m_Controller == null ? null : m_Controller.Element; } }

        /// <summary>
        /// InterruptedStates is assigned only here, so every constructor path yields a non-null
        /// list.
        /// </summary>
        internal TaskStateModel(Item controller)
        {
            InterruptedStates = new ObservableCollectionImpl<InterruptedStateModel>();
            m_Controller = controller.GetRefSafe();
        }

        /// <summary>
        /// Chains with a null controller, so Controller on such an instance yields null.
        /// </summary>
        public TaskStateModel(params InterruptedStateModel[] exceptions) : this((Item)null)
        {
            InterruptedStates.AddRange(exceptions);
        }

        public int TaskNumber
        {
            get { return m_TaskNumber; }
            set { DoPropertyChange(ref m_TaskNumber, "TaskNumber", value); }
        }

        public String TaskName
        {
            get { return m_TaskName; }
            set { DoPropertyChange(ref m_TaskName, "TaskName", value); }
        }

        public bool IsPaused
        {
            get { return m_IsPaused; }
            set { DoPropertyChange(ref m_IsPaused, "IsPaused", value); }
        }

        public Int64 CycleCount
        {
            get { return m_CycleCount; }
            set { DoPropertyChange(ref m_CycleCount, "CycleCount", value); }
        }

        public TimeSpan AvgCycleDuration
        {
            get { return m_AvgCycleDuration; }
            set { DoPropertyChange(ref m_AvgCycleDuration, "AvgCycleDuration", value); }
        }

        public TimeSpan MaxCycleDuration
        {
            get { return m_MaxCycleDuration; }
            set { DoPropertyChange(ref m_MaxCycleDuration, "MaxCycleDuration", value); }
        }

        public TimeSpan MinCycleDuration
        {
            get { return m_MinCycleDuration; }
            set { DoPropertyChange(ref m_MinCycleDuration, "MinCycleDuration", value); }
        }

        public TimeSpan LastCycleDuration
        {
            get { return m_LastCycleDuration; }
            set { DoPropertyChange(ref m_LastCycleDuration, "LastCycleDuration", value); }
        }

        public IObservableList<InterruptedStateModel> InterruptedStates { get; private set; }

        /// <summary>
        /// This is an explicit interface implementation, so it is reachable only through
        /// IUpdatable&lt;TaskStateModel&gt;. The scalar values are copied first, and the result is
        /// whatever the list merge returns.
        /// </summary>
        bool IUpdatable<TaskStateModel>.Update(TaskStateModel source)
        {
            AvgCycleDuration = source.AvgCycleDuration;
            MaxCycleDuration = source.MaxCycleDuration;
            MinCycleDuration = source.MinCycleDuration;
            LastCycleDuration = source.LastCycleDuration;
            CycleCount = source.CycleCount;
            TaskName = source.TaskName;
            TaskNumber = source.TaskNumber;

            // The factory ignores `old` and builds a new entry tied to this task's Controller. It
            // presets Breakpoint and ErrorCode from the source entry before Updater.Update copies
            // the rest.
            return Updater.UpdateList(InterruptedStates, source.InterruptedStates, (old, @new) => { old = new InterruptedStateModel(Controller) { Breakpoint = @new.Breakpoint, ErrorCode = @new.ErrorCode }; Updater.Update(old, @new); return old; });
        }
    }
}
