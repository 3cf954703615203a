/*
 * Keeps a bounded, lock-guarded list of actions queued against data points, pairing each Action
 * with the DataPoint it belongs to. AddAction appends under a lock on the list itself and returns
 * false when the list is full or the add throws, so callers can tell that the action was not
 * queued.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Shared.Data
{
    public class ActionRegister:IActionsRegister
    {
        private ILogger m_Logger;
        private const int m_MaximumWaitingActions = 10;
        
        public List<Tuple<DataPoint, Action>> m_WaitingPendingActions_ReqLock { get; set; }

        public ActionRegister(ILoggerFactory loggerFactory, int maximumWaitingActions  = m_MaximumWaitingActions)
        {
            // The logger is null when no factory is given; the null-conditional call in AddAction
            // then skips logging.
            m_Logger = loggerFactory?.CreateLogger<ActionRegister>();
            m_WaitingPendingActions_ReqLock = new List<Tuple<DataPoint, Action>>();
        }

        public bool AddAction(Action action, DataPoint dp)
        {
            try
            {
                lock (m_WaitingPendingActions_ReqLock)
                {
                    // The capacity check uses the constant limit of 10: with 10 entries queued, an
                    // eleventh call returns false and adds nothing.
                    if (m_WaitingPendingActions_ReqLock.Count < m_MaximumWaitingActions)
                    {
                        m_WaitingPendingActions_ReqLock.Add(Tuple.Create(dp, action));
                    }
                    else
                    {
                        return false;
                    }                   
                }
            }
            catch(Exception e)
            {
                m_Logger?.LogError("Add actions error " + e.Message);
                return false;
            }
            return true;
        }
    }
}
