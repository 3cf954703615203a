/*
 * Collects one page's variables in two phases. While filling, RegisterVariable appends each
 * variable with an index into a list of distinct connections; after SetReadOnly, GetPageVariables
 * reads them back. Variables flagged as system date/time are also recorded by position, so they
 * can be listed alone or left out of the normal listing. Registering after SetReadOnly throws, and
 * so does reading before it.
 */
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    public class PageInfoStorage
    {
        // 1 = filling, 0 = filled and read-only
        private int m_State;
        /// <summary>
        /// Distinct connections; each variable stores an index into this list rather than the
        /// connection itself.
        /// </summary>
        private List<Connection> m_Connections;
        private List<VariableInfoStorage> m_PageVariables;
        /// <summary>
        /// Positions in m_PageVariables, appended in registration order so they stay ascending.
        /// </summary>
        private List<int> m_SystemDateTimeVariables;

        private Workspace m_Workspace;
        public Workspace Workspace { get { return m_Workspace; } }
        public int OrderIndex { get; set; }

        private readonly object m_PersonalLock = new object();

        public PageInfoStorage(int orderIndex)
        {
            m_PageVariables = new List<VariableInfoStorage>();
            m_SystemDateTimeVariables = new List<int>();
            m_Connections = new List<Connection>();
            m_State = 1;
            m_Workspace = new Workspace();
            OrderIndex = orderIndex;
        }

        public bool CanAddVariables()
        {
            int currentState = m_State;
            if (m_State == 0)
                return false;
            return System.Threading.Interlocked.CompareExchange(ref m_State, currentState, currentState) == 1;
        }

        public void RegisterVariable(LinkedVariable variable, Variable hmiVariable, Connection connection, bool isSystemDateTime = false)
        {
            if (!CanAddVariables())
                throw new FormatException();
            // The lock serializes writers so that the recorded date/time position and the
            // connection index match the entry added next.
            lock (m_PersonalLock)
            {
                if(isSystemDateTime)
                    m_SystemDateTimeVariables.Add(m_PageVariables.Count);
                // IndexOf dedupes by equality, so three variables on one connection all get index
                // 0.
                var conIndex = m_Connections.IndexOf(connection);
                if(conIndex == -1)
                {
                    conIndex = m_Connections.Count;
                    m_Connections.Add(connection);
                }
                m_PageVariables.Add(new VariableInfoStorage()
                {
                    ConnectionId = conIndex,
                    HmiVariable = hmiVariable,
                    Variable = variable,
                });
            }
        }

        public void SetReadOnly()
        {
            var currentState = m_State;
            if(currentState == 0)
            {
                return;
            }
            // This only moves the state from 1 to 0; calling it again is a no-op.
            System.Threading.Interlocked.CompareExchange(ref m_State, 0, currentState);
        }

        public IEnumerable<Tuple<LinkedVariable, Variable, Connection>> GetPageVariables(bool systemDateTimeVariables = false)
        {
            // Because this is an iterator method, the check and the exception run only when
            // enumeration starts, not at the call.
            if (CanAddVariables())
                throw new Exception();
            if(systemDateTimeVariables)
            {
                for (int i = 0; i < m_SystemDateTimeVariables.Count; ++i)
                {
                    var index = m_SystemDateTimeVariables[i];
                    var storageVar = m_PageVariables[index];
                    var con = m_Connections[storageVar.ConnectionId];

                    yield return Tuple.Create(
                        storageVar.Variable,
                        storageVar.HmiVariable,
                        con);
                }
            } else
            {
                // Walks both lists together, skipping positions listed as date/time. For example,
                // registering A, B (date/time), C records positions [1]. This branch then yields A
                // and C, while the other branch yields only B.
                int currentIndex = 0;
                using (var variablesEn = m_PageVariables.GetEnumerator())
                using (var systemDateTimeEn = m_SystemDateTimeVariables.GetEnumerator())
                {
                    int nextDateTime = -1;
                    if (systemDateTimeEn.MoveNext())
                        nextDateTime = systemDateTimeEn.Current;


                    while(variablesEn.MoveNext())
                    {
                        VariableInfoStorage storageVar = variablesEn.Current;
                        if (currentIndex != nextDateTime)
                            yield return Tuple.Create(
                                storageVar.Variable,
                                storageVar.HmiVariable,
                                m_Connections[storageVar.ConnectionId]);
                        else if (systemDateTimeEn.MoveNext())
                            nextDateTime = systemDateTimeEn.Current;
                        ++currentIndex;
                    }
                }
            }
        }

        private struct VariableInfoStorage
        {
            public LinkedVariable Variable { get; set; }
            public Variable HmiVariable { get; set; }
            public int ConnectionId { get; set; }
        }
    }
}
