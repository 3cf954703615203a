/*
 * Keeps pending write commands in one list split by a cursor, m_CommandOffset: entries before it
 * have been handed out for transmission, entries from it onward are still waiting. EnqueueCommand
 * appends at the tail, GetFirstUnprocessedCommandInQueue hands out the entry at the cursor and
 * advances it, and SetExecutedStateOnLastProcessedCommand flags the entry just handed out.
 * UpdateCommands then writes each handed-out value back to its variable, and
 * RemoveACKCommandsFromQueue drops the leading entries that carry both flags and shifts the
 * cursor. Reset rewinds the cursor so handed-out entries are sent again, and every method except
 * NextCommandToProcess locks on the list itself.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.TelecontrolClient
{

    #region CommandQueue
    /// <summary>
    /// Implements a asynchron queue for telegrams for commands 
    /// </summary>
    class CommandQueue
    {
        #region fields
        /// <summary>
        /// this member points to the next element
        /// which is about to be transferred.
        /// </summary>
        int m_CommandOffset;

        /// <summary>
        /// The list is also the lock object, and insertion order is kept throughout, with the
        /// oldest entry at index 0.
        /// </summary>
        List<CommandStorage> m_CommandQueue;
        #endregion

        #region CommandQueue methods
        public CommandQueue()
        {
            m_CommandOffset = 0;
            m_CommandQueue = new List<CommandStorage>();
        }

        // Query methods
        public CommandStorage GetLastProcessedCommandInQueue()
        {

            CommandStorage element = null;

            lock (m_CommandQueue)
            {
                // With the cursor at 0 nothing has been handed out yet, so null is returned.
                if (m_CommandOffset > 0)
                {
                    element = m_CommandQueue[m_CommandOffset - 1];
                }
                return element;
            } // lock
        } // GetLastProcessedCommandInQueue


        public bool NextCommandToProcess()
        {
            // Looks only at index 0, the oldest entry still kept, and is true when that entry has
            // no flag set; an empty queue gives false.
            return (m_CommandQueue.Count > 0 && m_CommandQueue[0].CommandProcessState == CommandState.Ready);
        } // NextCommandToProcess

        public CommandStorage GetFirstUnprocessedCommandInQueue()
        {
            CommandStorage element = null;
            lock (m_CommandQueue)
            {
                if (m_CommandQueue.Count != m_CommandOffset)
                {
                    // Post-increment returns the entry at the old cursor: with offset 2 and five
                    // entries it returns index 2 and leaves the offset at 3. When every entry has
                    // been handed out, Count equals the offset and null is returned.
                    element = m_CommandQueue[m_CommandOffset++];
                }
            } // lock
            return element;

        } // GetFirstUnprocessedCommandInQueue

        public void SetExecutedStateOnLastProcessedCommand()
        {
            lock (m_CommandQueue)
            {
                if (m_CommandOffset != 0)
                {
                    // Offset minus one is the entry returned by the latest
                    // GetFirstUnprocessedCommandInQueue call; the OR keeps any Updated bit already
                    // set.
                    m_CommandQueue[m_CommandOffset - 1].CommandProcessState |= CommandState.CommandExecuted;
                }
            } // lock
        } // SetExecutedOnLastProcessedCommand

        public void UpdateCommands()
        {
            lock (m_CommandQueue)
            {
                for (int i = 0; i < m_CommandOffset; i++)
                {
                    // The Updated bit makes the write-back happen once per entry, however often
                    // this runs. It is applied to every handed-out entry, whether or not that
                    // entry is flagged executed.
                    if ((m_CommandQueue[i].CommandProcessState & CommandState.CommandUpdated) != CommandState.CommandUpdated)
                    {
                        m_CommandQueue[i].CommVar.SetValue(ValueSelection.CurrentValue,
                                                           m_CommandQueue[i].WrittenValue,
                                                           RuntimeValueAttributes.NowAndGood,
                                                           ValueTransformation.Convert);
                        m_CommandQueue[i].CommandProcessState |= CommandState.CommandUpdated;
                    }

                } // for
            } // lock
        } // UpdateCommands

        public void RemoveACKCommandsFromQueue()
        {

            int i;
            lock (m_CommandQueue)
            {
                for (i = 0; i < m_CommandOffset; i++)
                {
                    // Only a prefix is removed, stopping at the first entry whose state is not
                    // exactly Executed plus Updated. States 3,3,1,3 with offset 4 stop at i = 2,
                    // remove two entries and leave offset 2.
                    if (m_CommandQueue[i].CommandProcessState != (CommandState.CommandExecuted | CommandState.CommandUpdated))
                        break;
                } // for

                if (i > 0)
                    m_CommandQueue.RemoveRange(0, i);

                // Subtracting the removed count keeps the cursor on the same next waiting entry
                // after the list shifts.
                m_CommandOffset -= i;
            } // lock
        } // RemoveACKCommandsFromQueue

        public void EnqueueCommand(UpdaterItem itemToWrite)
        {

            bool enqueue;
            lock (m_CommandQueue)
            {
                enqueue = false;
                // Only waiting entries, from the cursor on, are searched. If one exists for the
                // same variable with no flags, enqueue becomes true, meaning already queued, so
                // repeated writes to one variable collapse into a single entry.
                for (int i = m_CommandOffset; i < m_CommandQueue.Count; i++)
                {
                    if (m_CommandQueue[i].CommVar == itemToWrite.CommVariable &&
                        m_CommandQueue[i].CommandProcessState == 0)
                    {
                        enqueue = true;
                        break;
                    }
                }
                if (enqueue == false)
                {
                    // New entries start in the Ready state through the CommandStorage constructor.
                    m_CommandQueue.Add(new CommandStorage(itemToWrite.CommVariable));
                }
            } // lock
        } // EnqueueCommand
        #endregion

        /// <summary>
        /// Reset command queue operates as failover function and reset the command queue
        /// </summary>
        public void Reset()
        {

            lock (m_CommandQueue)
            {
                for (int i = 0; i < m_CommandOffset; i++)
                {
                    if (m_CommandQueue[i].CommandProcessState != 0)
                    {
                        // Clearing the flags lets handed-out entries pass through execution and
                        // write-back again, and keeps RemoveACKCommandsFromQueue from dropping
                        // them.
                        m_CommandQueue[i].CommandProcessState = 0;
                    }
                } // for

                // Rewinding to 0 makes the next GetFirstUnprocessedCommandInQueue start again at
                // the oldest entry.
                m_CommandOffset = 0;

            } // lock

        } // Reset

    }
    #endregion
}
