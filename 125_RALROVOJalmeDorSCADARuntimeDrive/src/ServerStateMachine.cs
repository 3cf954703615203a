using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.Telecontrol;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using System;
using System.Collections.Generic;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.TelecontrolServer
{
    /// <summary>
    /// State maschine for the telecontrol server side
    /// Depends on the chosen driver parameters the state maschine has to react differently
    /// </summary>
    class ServerStateMachine
    {
        /// <summary>
        /// Reference to the telegram builder
        /// </summary>
        TelegramBuilder m_TelegramBuilder;

        /// <summary>
        /// Time of the last send of spontaneous telegrams
        /// </summary>
        DateTime m_LastSpontaneousSend;

        /// <summary>
        /// Actual log information storage
        /// </summary>
        LogInfo m_LogInfo;

        /// <summary>
        /// List of all registered items in the monitor direction
        /// </summary>
        UpdaterItemsList m_RegisteredItems;

        /// <summary>
        /// Current Configuration in the driver parameters
        /// </summary>
        TelecontrolServerDriverParameters m_DriverParameters;

        /// <summary>
        /// Message type stack, used to group all types that require 
        /// the same transmission cause but have a different asdu type
        /// </summary>
        Stack<ASDU_Types> m_AcquisitonTypeGroup;

        /// <summary>
        /// Communication address of the remote device
        /// </summary>
        int m_CurrentAcquisitionCommonAddress;

        /// <summary>
        /// Offset of the first information object within the acqusition loop
        /// </summary>
        int m_CurrentAcquisitionVariableOffset;

        /// <summary>
        /// Last 4 bit of the transmission cause
        /// </summary>
        int m_CurrentAcquisitionGroup;

        /// <summary>
        /// Queue for sending values after injection
        /// </summary>
        List<ReadAfterWriteStorage> m_WriteQueue;

        /// <summary>
        /// Contains all received telegrams
        /// </summary>
        Queue<TelegramParser> m_ReceivedQueue;

        /// <summary>
        /// Actual telecontrol task
        /// </summary>
        TelecontrolTask m_CurrentTask;

        /// <summary>
        /// Actual task state
        /// </summary>
        States m_CurrentState;

        /// <summary>
        /// Actuel telecontrol task to be done
        /// </summary>
        public TelecontrolTask CurrentTask
        {
            get
            {
                return m_CurrentTask;
            }
            set
            {
                m_CurrentTask = value;
            }
        }

        /// <summary>
        /// Actual state within excecution of the task
        /// </summary>
        public States CurrentState
        {
            get
            {
                return m_CurrentState;
            }
            set
            {
                m_CurrentState = value;
            }
        }

        /// <summary>
        /// Push the new received telegram into the queue
        /// </summary>
        public void EnqueueReceivedTelegram(TelegramParser tp)
        {
            m_ReceivedQueue.Enqueue(tp);
        }

        /// <summary>
        /// The write queue is shared with the code that fills it and is only read here under a lock
        /// on the list itself, so every other user must lock the same list. Reset runs first, then
        /// task and state are set again explicitly.
        /// </summary>
        public ServerStateMachine(TelegramBuilder tb, UpdaterItemsList registeredItems, TelecontrolServerDriverParameters driverParameters, List<ReadAfterWriteStorage> writeQueue, LogInfo logInfo)
        {
            Reset();

            m_TelegramBuilder = tb;
            m_RegisteredItems = registeredItems;
            m_DriverParameters = driverParameters;
            m_WriteQueue = writeQueue;

            m_CurrentTask = TelecontrolTask.CommInit;
            m_CurrentState = States.TaskInit;

            // Capacity 256 only presizes the stack; it is refilled on every general interrogation.
            m_AcquisitonTypeGroup = new Stack<ASDU_Types>(256);
            m_CurrentAcquisitionVariableOffset = 0;
            m_CurrentAcquisitionGroup = 0;
            m_ReceivedQueue = new Queue<TelegramParser>();
            // MinValue makes the first time check pass at once, so the first queued value goes out
            // without waiting for the period.
            m_LastSpontaneousSend = DateTime.MinValue;

            m_LogInfo = logInfo;
        }


        /// <summary>
        /// Called repeatedly by the channel loop; each call does one step of the current task and
        /// returns what the channel should do next (send, receive or both). CommInit falls through
        /// to the default branch and so starts with task selection.
        /// </summary>
        public ChannelAction ProcessTask()
        {
            ChannelAction action = ChannelAction.NoAction;


            switch (m_CurrentTask)
            {
                // Idle Task is finished processing the new task is requested
                case TelecontrolTask.Idle:
                    {
                        action = ServerTaskSelection();
                        break;
                    }

                // Do the data acquisition
                case TelecontrolTask.DataAcquisition:
                    {
                        action = DataAcquisitionTask();
                        break;
                    }

                case TelecontrolTask.TestFrame:
                    {
                        action = SendTestFrameTask();
                        break;
                    }
                    // Task is unknown
                default:
                    {
                        // Select a new task this could be a very primitive state
                        // since something has gone wrong
                        action = ServerTaskSelection();
                        break;
                    }
            }

            return action;
        }


        /// <summary>
        /// Processing of a normal task under init the server waits for
        /// a request from master and decides what to do after that
        /// </summary>
        ChannelAction ServerTaskSelection()
        {
            ChannelAction action = ChannelAction.NoAction;

            switch (m_CurrentState)
            {
                case States.TaskInit:
                    {
                        m_CurrentState = States.AwaitRequest;
                        action = ChannelAction.Receive;
                        break;
                    }

                case States.AwaitRequest:
                    {
                        // With no request pending, spontaneous values take priority over just
                        // waiting; HandleSpotaneous returns Receive when it has nothing to send.
                        if (m_ReceivedQueue.Count == 0)
                        {
                            // Querry if new spontaneous were received, if not 
                            // return the receive flag in order to receive the next telegram information
                            return HandleSpotaneous();
                        }

                        // A telegram has been recieved extract the information
                        if (m_ReceivedQueue.Peek().GetAPDUFormat() == APDU_Format.FormatU)
                        {
                            return HandleUFormat();
                        }
                        else if (m_ReceivedQueue.Peek().GetAPDUFormat() == APDU_Format.FormatI)
                        {
                            return HandleIFormat();
                        }
                        // Other formats need no reply here, remove them from the queue
                        m_ReceivedQueue.Dequeue();
                        action |=  ChannelAction.Receive;
                        break;
                    }
            }

            return action;
        }

        /// <summary>
        /// Handle a spontaneous request and build a new telegram and does NOT reset
        /// the current state
        /// </summary>
        ChannelAction HandleSpotaneous()
        {
            int numberOfInformationObjects = 0;

            // Take the first signal to examine what kind of type to send in order to group them
            ASDU_Types currentTelegramType = ASDU_Types.Invalid;

            // Current buffer ptr offset start writing after header abd CA and TC
            int currentWritePointer = 8 + m_DriverParameters.TransmissionCauseLength + m_DriverParameters.CommonAddressLength;

            lock (m_WriteQueue)
            {
                // Build the telegram for spontaneous because there are written values in the queue
                // either because of the number of elements in the queue or because of the time passed
                if (m_WriteQueue.Count > m_DriverParameters.VarCountSpontaneous ||
                    (DateTime.UtcNow.Subtract(m_LastSpontaneousSend).TotalSeconds > m_DriverParameters.VarSpontaneousPeriode &&
                     m_WriteQueue.Count > 0))
                {
                    // Start examining the oldest item and thus start at zero always
                    int readIndex = 0;
                    // A running average of the old value and the current count, not a true mean: 0
                    // then 10 gives 5, then 10 again gives 7.5.
                    m_LogInfo.AverageWriteQueueCount = (m_LogInfo.AverageWriteQueueCount + m_WriteQueue.Count) / 2.0;


                    // The scan always restarts at index zero; items already marked WaitForRead are
                    // skipped, so older entries go out first.
                    ReadAfterWriteStorage current = GetNextWritableItem(ref readIndex);

                    // Loop over all items in the write queue that are written at least once
                    while (current != null)
                    {
                        // Cast the communication paraqmeters to the driver specific variant
                        TelecontrolServerHWAddress commParams = current.CurrentItem.CommVariable.CommunicationParameters as TelecontrolServerHWAddress;

                        // This is the first one that we find since not all telecontrol telegramtypes
                        // mix together
                        if (currentTelegramType == ASDU_Types.Invalid)
                        {
                            // Only one ASDU type may go in one telegram; the first writable item
                            // fixes the type, and items of other types stop the loop and wait for
                            // a later telegram.
                            currentTelegramType = commParams.TelegramType;
                        }

                        // we find a different telegram type this one is handled in the next telegram
                        // the write item has to wait for the read value
                        if (currentTelegramType != commParams.TelegramType)
                        {
                            break;
                        }

                        // The flag is set before the object is built; an item that does not fit
                        // has it cleared again and is picked up by the next scan.
                        current.WaitForRead = true;

                        // Read the actual value
                        current.WrittenValue = current.CurrentItem.CommVariable.GetValue(ValueSelection.ActualValue, out RuntimeValueAttributes rtValueAttributes, ValueTransformation.ScaledValue);

                        // Build the monitor information object
                        int nPtr = m_TelegramBuilder.BuildMonitorInformationObject(commParams.TelegramType, current.CurrentItem.CommVariable, commParams.InformationObjectAddress, currentWritePointer);

                        // end reached in this telegram there is no more space we have to wait for the next one
                        if (nPtr >= 253)
                        {
                            current.WaitForRead = false;
                            break;
                        }
                        else
                        {
                            currentWritePointer = nPtr;
                        }

                        numberOfInformationObjects++;

                        // Get the next writable item
                        current = GetNextWritableItem(ref readIndex);
                    }
                }
            }

            // at least one information object has been found
            if (numberOfInformationObjects > 0)
            {
                // Build the header of the new telegram, Sequence ist not needed
                m_TelegramBuilder.Build_ASDU_Header(currentTelegramType, (byte)ASDU_Transmission_Causes.Spontaneous, currentWritePointer - 2, (byte)numberOfInformationObjects, m_DriverParameters.CommonAddress);

                m_LastSpontaneousSend = DateTime.UtcNow;
                return ChannelAction.Send;

            }
            else
            {
                // No spontanous has been build return the receieve flag in order to recieve a new telegram
                return ChannelAction.Receive;
            }
        }


        /// <summary>
        /// Handle the incoming format u telegram, only start of transmission and test frames
        /// have to be confirmed 
        /// </summary>
        ChannelAction HandleUFormat()
        {

            // Dequeue the head of queue
            TelegramParser tp = m_ReceivedQueue.Dequeue();

            // Read the control field of the u format telegram
            FormatU formatU = tp.ParseFormatUControlField();

            ChannelAction action = ChannelAction.Receive;

            // Confirm the start dt of transmission 
            if ((formatU & FormatU.STARTDT) == FormatU.STARTDT && (formatU & FormatU.ACT) == FormatU.ACT)
            {
                m_TelegramBuilder.BuildFormatU_APDU(FormatU.STARTDT | FormatU.CON);
                action = ChannelAction.Send;
            }

            // Test Frame will be confirmed under Idle state also
            if ((formatU & FormatU.TESTFR) == FormatU.TESTFR && (formatU & FormatU.ACT) == FormatU.ACT)
            {
                m_TelegramBuilder.BuildFormatU_APDU(FormatU.TESTFR | FormatU.CON);
                action = ChannelAction.Send;
            }

            // Reset the task stat machine
            m_CurrentState = States.AwaitRequest;

            // Receive is always added so the channel keeps listening after any reply.
            return action | ChannelAction.Receive;
        }


        /// <summary>
        /// Handle the IFormat telegrams. if C_IC telegram is received
        /// do an acquisition process otherwise process the command and confirm it
        /// </summary>
        ChannelAction HandleIFormat()
        {
            // Dequeue the head of queue
            TelegramParser tp = m_ReceivedQueue.Dequeue();

            if (tp.GetASDUType() == ASDU_Types.C_IC &&
                tp.GetTransmissonCause() == ASDU_Transmission_Causes.Activation)
            {
                // Do the data acquisition, set the cause to activation acquisition
                m_CurrentState = States.TaskInit;
                m_CurrentTask = TelecontrolTask.DataAcquisition;

                // Code the acquisition type related to interrogation command inormation element
                // Last 4 bit are interessting => subract 20
                m_CurrentAcquisitionGroup = tp.GetLastCommandInformationElement() - 20;
                m_CurrentAcquisitionCommonAddress = tp.GetCommonAddress();

                m_TelegramBuilder.Build_C_IC_Selection(ASDU_Transmission_Causes.Activation_Con, m_CurrentAcquisitionGroup, m_CurrentAcquisitionCommonAddress);
            }
            else
            {
                // go in idle no acquisition will be done idle wait for next telegram
                m_CurrentState = States.TaskInit;
                m_CurrentTask = TelecontrolTask.Idle;

                // Handle the information for supported commands
                if (tp.ContainsSupportedCommandASDUType() == true)
                {
                    // ProcessCommand already copies the telegram and sets its cause.
                    ProcessCommand(tp);
                }
                else
                {
                    // Repeat the telegram as activation confirmation
                    m_TelegramBuilder.Copy_APDU_FromBuffer(tp.Buffer);
                    m_TelegramBuilder.SetTransmissionCause(ASDU_Transmission_Causes.Activation_Con);
                }

                // Send information and go back in idle mode
                return ChannelAction.Send;
            }

            return ChannelAction.Send;
        }


        /// <summary>
        /// Processes a command and creates a positive telegram that equals the incoming telegram
        /// </summary>
        void ProcessCommand(TelegramParser telegramParser)
        {
            bool isCommandExecuted = false;

            // Every registered item with a matching object address counts as executed, even if its
            // type has no case in the switch below and so nothing is written.
            for (int i = 0; i < m_RegisteredItems.Count; i++)
            {
                CommunicationVariable currentVar = m_RegisteredItems[i].CommVariable;

                if (currentVar != null)
                {
                    // Assumes every non null variable carries TelecontrolServerHWAddress
                    // parameters; any other type gives null here and the next access throws.
                    TelecontrolServerHWAddress commAddress = m_RegisteredItems[i].CommVariable.CommunicationParameters as TelecontrolServerHWAddress;

                    int startInformatinObject = telegramParser.GetStartOffsetOfInformationObjectArray();

                    // both variables and telegram are coded telecontrol obj addresses

                    if (commAddress.InformationObjectAddress == telegramParser.GetInformationObjectAddress(startInformatinObject))
                    {
                        switch (commAddress.TelegramType)
                        {
                            case ASDU_Types.C_DC_NA:
                                {

                                    byte sco = telegramParser.GetLastCommandInformationElement();

                                    // only the lower two bits hold the command state
                                    currentVar.SetInt64Value(ValueSelection.WriteValue, (long)(sco & 0x03), RuntimeValueAttributes.NowAndGood, ValueTransformation.RawValue);
                                    break;
                                }
                        }
                        
                        isCommandExecuted = true;
                    }


                }
            }

            m_TelegramBuilder.Copy_APDU_FromBuffer(telegramParser.Buffer);

            // An executed command is confirmed (cause 7), as the client (123) awaits it.
            if (isCommandExecuted == true)
            {
                m_TelegramBuilder.SetTransmissionCause(ASDU_Transmission_Causes.Activation_Con);
            }
            else
            {
                m_TelegramBuilder.SetTransmissionCause(ASDU_Transmission_Causes.UnknownInformationObjAddr);
            }
        }

        /// <summary>
        /// According to the control direction procedure a master can request a control
        /// of client using a test frame telegram
        /// </summary>
        ChannelAction SendTestFrameTask()
        {
            ChannelAction action = ChannelAction.NoAction;

            // TaskInit moves on to SendRequest in this same call, so the test frame goes out on
            // the first call.
            if (m_CurrentState == States.TaskInit)
            {
                m_CurrentState = States.SendRequest;
            }

            switch (m_CurrentState)
            {
                case States.SendRequest:
                    {
                        // build the testframe 
                        m_TelegramBuilder.BuildFormatU_APDU(FormatU.TESTFR | FormatU.ACT);

                        action = ChannelAction.Send | ChannelAction.Receive;

                        m_CurrentState = States.AwaitResponse;
                        break;
                    }

                case States.AwaitResponse:
                    {
                        action = ChannelAction.Receive;
                        bool confirmed = false;
                            // Wait for response, other telegrams are queued again in their order
                            for (int pending = m_ReceivedQueue.Count; pending > 0; pending--)
                        {
                            TelegramParser tp = m_ReceivedQueue.Dequeue();

                            // Read the format and wait for the FormatU APDU
                            if (!confirmed && tp.GetAPDUFormat() == APDU_Format.FormatU)
                            {
                                FormatU FormatU = tp.ParseFormatUControlField();

                                if ((FormatU & FormatU.TESTFR) == FormatU.TESTFR && (FormatU & FormatU.CON) == FormatU.CON)
                                {
                                    confirmed = true;
                                    continue;
                                }
                            }  
                            m_ReceivedQueue.Enqueue(tp);
                        }

                        if (confirmed)
                        {
                            m_CurrentState = States.TaskInit;
                            m_CurrentTask = TelecontrolTask.Idle;

                            // simply leave the method here and query for getting the newtask
                            // we don't have information that is to be replied to master and is not
                            // relevant  in answering the control direction procedure
                            return ChannelAction.NoAction;
                        }
                        break;
                    }

            }

            return action;
        }


        /// <summary>
        /// Executes an acquisition request -> an acquisition
        /// variables will be created as it is different from controling
        /// an spotaneous task
        /// </summary>
        ChannelAction DataAcquisitionTask()
        {
            ChannelAction action = ChannelAction.NoAction;
            bool confirmationBuild = false;

            switch (m_CurrentState)
            {
                // Init the acquisition process, A slave may only send one Acquisition cause
                case States.TaskInit:
                    {
                        action = ChannelAction.NoAction;
                        m_CurrentState = States.SendResponse;

                        // The stack is rebuilt from every supported monitor type in the enum; the
                        // type on top is handled first and popped once the whole variable list has
                        // been scanned for it.
                        m_AcquisitonTypeGroup.Clear();

                        // Get all Telecontrol Enums puts those into the stack that are monitor types
                        foreach (var telegramType in Enum.GetValues(typeof(ASDU_Types)))
                        {
                            if (TelegramBase.IsSupportedMonitorType((ASDU_Types)telegramType))
                            {
                                m_AcquisitonTypeGroup.Push((ASDU_Types)telegramType);
                            }
                        }

                        // Clear acquisition information
                        m_CurrentAcquisitionVariableOffset = 0;
                        break;
                    }

                    // Executes the actual build task until end is reached
                case States.SendResponse:
                    {
                        action = ChannelAction.Send;

                        // Keeps scanning until a telegram is built or all types are done. When the
                        // last type is done the confirmation (Activation_Conf) replaces any data
                        // and the task goes back to Idle.
                        do
                        {
                            // The offset reaching Count marks the end of one pass for the current
                            // type; it is incremented per visited item in
                            // BuildInformationObjectArray.
                            if (m_CurrentAcquisitionVariableOffset == m_RegisteredItems.Count)
                            {
                                // Only one type, end acquisition
                                if (m_AcquisitonTypeGroup.Count <= 1)
                                {
                                    // Send the confirmation telegram
                                    m_TelegramBuilder.Build_C_IC_Selection(ASDU_Transmission_Causes.Activation_Conf, m_CurrentAcquisitionGroup, m_CurrentAcquisitionCommonAddress);

                                    m_CurrentState = States.TaskInit;
                                    m_CurrentTask = TelecontrolTask.Idle;
                                    break;
                                }
                                else
                                {
                                    // here is the point where other integer types are addressed with an other
                                    // telegram build out of several telegrams go back to start of list with the next type
                                    m_AcquisitonTypeGroup.Pop();
                                    m_CurrentAcquisitionVariableOffset = 0;
                                }

                            }
                            confirmationBuild = BuildInformationObjectArray();

                        } while (!confirmationBuild);

                        break;
                    }
            }

            return action;
        }

        /// <summary>
        /// Knowing the variable offset we go from the beginning of the
        /// telegram on the telegram offset and build an array while arraysize < 10 or end of variable list is reached
        /// The build is interrupted if we reach the end of the telegram and a new one must be
        /// build
        /// </summary>
        bool BuildInformationObjectArray()
        {
            // Current buffer ptr offset start writing after header abd CA and TC
            int nPtr = 8 + m_DriverParameters.TransmissionCauseLength + m_DriverParameters.CommonAddressLength;

            // Max number of objects in a telegram is always <= 10
            int numberOfInformationObjects = 0;
            int cached_nPtr = 0;

            // Iterate over the variables, going on from the last start item
            for (int i = m_CurrentAcquisitionVariableOffset; i < m_RegisteredItems.Count; i++)
            {
                // The offset moves forward before the item is checked, so items skipped for null
                // or a different type are never revisited in this pass.
                m_CurrentAcquisitionVariableOffset++;

                // The variable offset does not have to match the sequence number
                CommunicationVariable commVariable = m_RegisteredItems[i].CommVariable;

                // Any registered item could have a null CommunicationVariable (since obsolete)
                if (commVariable != null)
                {
                    TelecontrolServerHWAddress commParams = m_RegisteredItems[i].CommVariable.CommunicationParameters as TelecontrolServerHWAddress;

                    if (commParams.TelegramType == m_AcquisitonTypeGroup.Peek())
                    {
                        cached_nPtr = m_TelegramBuilder.BuildMonitorInformationObject(m_AcquisitonTypeGroup.Peek(), commVariable, commParams.InformationObjectAddress, nPtr);

                        // Here the limit test is strict (> 253), while the spontaneous path stops
                        // at >= 253.
                        if (cached_nPtr > 253)
                        {
                            // The information object does not fit in any more, so it will be
                            // considered again on the next telegram
                            m_CurrentAcquisitionVariableOffset--;
                            break;
                        }
                        nPtr = cached_nPtr;
                        numberOfInformationObjects++;

                        // Maximum number is 10
                        if (numberOfInformationObjects == 10)
                        {
                            break;
                        }
                    }
                }
            }

            // No jobs to do leave build
            if (numberOfInformationObjects == 0)
            {
                return false;
            }

            // The cause byte is 20 plus the group, so it echoes the interrogation qualifier that
            // was received.
            m_TelegramBuilder.Build_ASDU_Header(m_AcquisitonTypeGroup.Peek(), (byte)(20 + m_CurrentAcquisitionGroup), nPtr - 2, (byte)numberOfInformationObjects, m_CurrentAcquisitionCommonAddress);

            return true;
        }

        /// <summary>
        /// Reset task and state
        /// </summary>
        public void Reset()
        {
            m_CurrentState = States.TaskInit;
            m_CurrentTask = TelecontrolTask.CommInit;
        }

        /// <summary>
        /// Get the next writable item in the telecontrol write queue
        /// </summary>
        /// <param name="index">Index to start at</param>
        /// <returns>The next writable item or null if no item is to be written</returns>
        public ReadAfterWriteStorage GetNextWritableItem(ref int index)
        {
            // Returns the first entry at or after index that is not waiting for read and leaves
            // index on it; the caller must move on itself. Since the spontaneous path sets
            // WaitForRead before calling again, the same item is never returned twice.
            while (index < m_WriteQueue.Count)
            {
                if (m_WriteQueue[index].WaitForRead == false)
                {
                    return m_WriteQueue[index];
                }

                index++;
            }

            return null;
        }


    }
}
