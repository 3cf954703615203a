/*
 * Runs script command data points. On each local run it snapshots the script source text under the
 * data point's read lock and hands that text to a runner supplied by the subclass. The constructor
 * binds the core to its DataPointCommandScript parent and rejects any other data point type, so
 * the typed field holds a script point for every later run. The two error flags are plain settable
 * state with no logic of their own here.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.SCADA.Shared.Validation.Data;
using System;

namespace RALROVO.SCADA.Shared.Data
{
    public abstract class DPCommandScriptCore : DPCore
    {
        #region error vars
        private bool m_ErrorIsSentFromScript = false;
        private bool m_AlarmPending_MustBeSetOrGetButCannotBeModified = false;

        public bool ErrorIsSentFromScript
        {
            get => m_ErrorIsSentFromScript;
            set => m_ErrorIsSentFromScript = value;
        }
        public bool AlarmPending_MustBeSetOrGetButCannotBeModified
        {
            get => m_AlarmPending_MustBeSetOrGetButCannotBeModified;
            set => m_AlarmPending_MustBeSetOrGetButCannotBeModified = value;
        }
        #endregion
        #region Construction
        protected DataPointCommandScript m_DpCommandScript = null;

        public DPCommandScriptCore(DataPoint parentDataPoint)
            : base(parentDataPoint)
        {
            // The base constructor has already thrown on null, so this check only catches a parent
            // of the wrong data point type.
            if (!(parentDataPoint is DataPointCommandScript))
                throw new ArgumentException("wrong type of init argument - cannot initialize " + this.GetType().Name + " core with " + parentDataPoint.GetType().Name + " data point");

            m_DpCommandScript = (DataPointCommandScript)parentDataPoint;
        }
        #endregion
        #region Public Methods
        public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
        {


            // The source is read inside both the data point read lock and the property's
            // converted-value lock and copied into a local. The script therefore runs after both
            // using blocks have released those locks.
            DPValueStringProperty scriptSourceVsp = m_DpCommandScript.ScriptSource;
            string scriptSourceContent = null;

            using (m_ParentDataPoint.EnterReadLockForVSPOperations())
            {
                using (DPProperty.ConvertedValueDPPropertyLock lockObj = scriptSourceVsp.Get(true))
                {
                    scriptSourceContent = scriptSourceVsp.Value;
                }
            }

            RunScript_MustBeCalledUnderLockForDPAccess(localRunServices, scriptSourceContent);

            // we always report no comm error here, whether or not script ended with error
            return LocalRunResult.Empty;
        }
        public abstract void RunScript_MustBeCalledUnderLockForDPAccess(ILocalRunServices localRunServices, string scriptSource_MustNotBeModified);
        /// <summary>
        /// Returns true so callers checking IsScript treat this core as a script; the DPCore
        /// default is false.
        /// </summary>
        public override bool IsScript()
        {
            return true;
        }
        #endregion
    }
}
