/*
 * Holds one queued command: the target communication variable, a captured value and a flag state.
 * StoreVariableValue snapshots the variable's work value unchanged, and
 * SetVariableValueToWrittenValue writes that snapshot back as the current value with NowAndGood
 * attributes. Init returns the state to Ready.
 */
using System;
using System.Text;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.Telecontrol;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.TelecontrolClient
{
    #region CommandState
    /// <summary>
    /// Ready is zero, the absence of both bits, so it is tested with == rather than a mask. The
    /// value 0x03 marks a command both executed and written back, which is the state
    /// RemoveACKCommandsFromQueue requires.
    /// </summary>
    [Flags]
    enum CommandState
    {
        Ready = 0x00,
        CommandExecuted = 0x01,
        CommandUpdated = 0x02
    } // CommandState
    #endregion

    #region CommandStorage
    class CommandStorage
    {
        #region fields
        /// <summary>
        /// Stays null until StoreVariableValue runs.
        /// </summary>
        object m_WrittenValue;
        private CommunicationVariable m_CommVar;
        private CommandState m_CommandProcessState;
        #endregion

        #region properties
        public object WrittenValue { get { return m_WrittenValue; } }
        public CommunicationVariable CommVar { get { return m_CommVar; } }
        public CommandState CommandProcessState { get { return m_CommandProcessState; } set { m_CommandProcessState = value; } }
        #endregion

        #region constructors
        public CommandStorage(CommunicationVariable commVar)
        {
            m_CommVar = commVar;
            Init();
        }

        #endregion
        /// <summary>
        /// Sets the internal written Value to the given CommunicationVariable
        /// allowing PThys update
        /// </summary>
        public void SetVariableValueToWrittenValue()
        {
            m_CommVar.SetValue(ValueSelection.CurrentValue, m_WrittenValue, RuntimeValueAttributes.NowAndGood, ValueTransformation.Convert);
        } // SetVariableValueToWrittenValue


        public void StoreVariableValue()
        {
            RuntimeValueAttributes attributes;
            // The attributes returned with the work value are not kept.
            m_WrittenValue = m_CommVar.GetValue(ValueSelection.WorkValue, out attributes, ValueTransformation.NoChange);

        } // StoreVariableValue

        public void Init()
        {
            m_CommandProcessState = CommandState.Ready;
        }

    } // CommandStorage

    #endregion
}
