using System;
using System.Diagnostics;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.EvaluationEngine.FBD.Variables
{
    /// <summary>
    /// Storage class for variables used in evaluation engine.
    /// If variable isn't read or written in last 15s state expires,
    /// read/write countdown is reset and ready for next access.
    /// </summary>
    public class VariableItem
    {
        /// <summary>
        /// Lock object for syncronisation in state access.
        /// </summary>
        private object m_writing_state_lock = new object();

        /// <summary>
        /// Time after which will be written state atomiticaly reseted.
        /// </summary>
        private DateTime m_writing_state_waiting_expiration;

        /// <summary>
        /// Shared variable state.
        /// </summary>
        private WritingState m_writing_state;

        /// <summary>
        /// Variable engine entity with logic.
        /// </summary>
        private IVariable m_engine_variable;

        /// <summary>
        /// Stored communication variable.
        /// </summary>
        private CommunicationVariable m_communication_variable;

        /// <summary>
        /// Parent function node (engine).
        /// </summary>
        private FunctionNode m_parent_node;

        /// <summary>
        /// Type of engine variable.
        /// </summary>
        private VariableOrigin m_variable_origin;

        /// <summary>
        /// Variable name prefix.
        /// </summary>
        private string m_variable_name_prefix;

        /// <summary>
        /// Variable mean (AccessGUID)
        /// </summary>
        private System.Guid m_access_guid;

        /// <summary>
        /// Flag if variable has been exported to OPC.
        /// </summary>
        private bool m_opc_visible;

        /// <summary>
        /// Storage constructor for logical variables
        /// </summary>
        /// <param name="engine_variable">Logical variable.</param>
        public VariableItem(IVariable engine_variable)
            : this(engine_variable, null, null, VariableOrigin.SW)
        {
            // The chained base constructor resets the prefix to empty, so the prefix must be set
            // here, after it runs.
            m_variable_name_prefix = "SW";
        }
        
        /// <summary>
        /// Storage constructor for logical variables
        /// </summary>
        /// <param name="engine_variable">Logical variable.</param>
        /// <param name="name_prefix">Variable name prefix.</param>
        /// <param name="origin">Variable origin.</param>
        public VariableItem(IVariable engine_variable, string name_prefix, VariableOrigin origin)
            : this(engine_variable, null, null, origin)
        {
            // Set after the base constructor, which always clears the prefix; a null name_prefix
            // is stored as given.
            m_variable_name_prefix = name_prefix;
        }

        /// <summary>
        /// Storage constructor for hw variables
        /// </summary>
        /// <param name="engine_variable">Logical variable.</param>
        /// <param name="communication_variable">Communication variable.</param>
        public VariableItem(
            IVariable engine_variable,
            CommunicationVariable communication_variable) :
            this(engine_variable, communication_variable, null, VariableOrigin.HW)
        {
            // Checked only after the base constructor has already run, so a null engine_variable
            // fails there first with its own message.
            if (communication_variable == null)
                throw new ArgumentException("The communication_variable cannot be null", "communication_variable");

            m_variable_name_prefix = "HW";
            // Must follow the base constructor, which sets CopyCommError to false; only items
            // carrying a communication variable turn it back on.
            engine_variable.CopyCommError = true;
        }

        /// <summary>
        /// Storage entity contructor for FDB sceheme variables.
        /// </summary>
        /// <param name="engine_variable">Engine variable.</param>
        /// <param name="parent_node">Parent node</param>
        /// <param name="variable_origin">Variable origin.</param>
        public VariableItem(
            IVariable engine_variable,
            FunctionNode parent_node,
            VariableOrigin variable_origin) :
            this(engine_variable, null, parent_node, variable_origin)
        {
            // Scheme variables need a parent node because the prefix and the variable's ParentNode
            // are both taken from it.
            if (parent_node == null)
                throw new ArgumentException("The parent_node cannot be null", "parent_node");
            // SW and HW are reserved for the other constructors, so a scheme variable can never
            // pose as a logical or hardware one.
            if (variable_origin == VariableOrigin.SW || variable_origin == VariableOrigin.HW)
                throw new ArgumentException("The variable_origin cannot be HW or SW", "variable_origin");

            // ExtractOutputTerminal later reads ParentNode from the variable itself, so the link
            // is stored on the variable too.
            engine_variable.ParentNode = parent_node;
            m_variable_name_prefix = parent_node.VariableNamePrefix;
        }

        /// <summary>
        /// Base constructor for all storage entities.
        /// </summary>
        /// <param name="engine_variable">Logical node representation.</param>
        /// <param name="communication_variable">Communication node representation.</param>
        /// <param name="parent_node">Parent converted scheme node.</param>
        /// <param name="variable_origin">Entity origin/type.</param>
        private VariableItem(
            IVariable engine_variable,
            CommunicationVariable communication_variable,
            FunctionNode parent_node,
            VariableOrigin variable_origin)
        {
            // Every public constructor chains here, so a null engine variable is rejected before
            // any derived constructor touches it.
            if (engine_variable == null)
                throw new ArgumentException("The engine_variable cannot be null", "engine_variable");

            // Default for every item; only the hardware constructor sets it back to true
            // afterwards.
            engine_variable.CopyCommError = false;

            // Stays empty until InsertVariable assigns the key the item is stored under.
            m_access_guid = Guid.Empty;
            m_engine_variable = engine_variable;
            m_communication_variable = communication_variable;
            m_parent_node = parent_node;
            m_variable_origin = variable_origin;
            // MinValue together with WritingState.None means no pending access and no deadline.
            m_writing_state_waiting_expiration = DateTime.MinValue;
            m_writing_state = WritingState.None;

            m_opc_visible = false;
            m_variable_name_prefix = "";
        }

        /// <summary>
        /// Extract output terminal (if applicable)
        /// </summary>
        /// <param name="variable">Variable</param>
        /// <param name="origin">Variable origin</param>
        /// <returns>Node parents output terminal</returns>
        public static Terminals.OutputTerminal ExtractOutputTerminal(IVariable variable, VariableOrigin origin)
        {
            if (variable == null)
                return null;

            FunctionNode parent_node = variable.ParentNode;
            if (parent_node != null)
            {
                try
                {
                    // Strips the node name and the joining dot. Example: "Pid1.Out.Manual" under
                    // node "Pid1" gives "Out.Manual". Any failure, such as a name shorter than the
                    // node name or a missing terminal, is swallowed and yields null.
                    string name = variable.Name.Substring(parent_node.NodeName.Length).TrimStart(new char[] { '.' });
                    String terminal_name;

                    switch (origin)
                    {
                        case VariableOrigin.OutputManualValue:
                            // Drops the last 8 characters, the suffix of a manual value variable,
                            // to get the terminal name.
                            terminal_name = name.Substring(0, name.Length - 8);
                            return Terminals.Terminal.SafeTypeCastToOutputTerminal(parent_node.Outputs[terminal_name]);

                        case VariableOrigin.OutputMode:
                            // Drops the last 9 characters, the suffix of an output mode variable,
                            // to get the terminal name.
                            terminal_name = name.Substring(0, name.Length - 9);
                            return Terminals.Terminal.SafeTypeCastToOutputTerminal(parent_node.Outputs[terminal_name]);

                        case VariableOrigin.OutputAutomaticValue:
                            // Automatic value variables carry the bare terminal name, so no suffix
                            // is removed.
                            return Terminals.Terminal.SafeTypeCastToOutputTerminal(parent_node.Outputs[name]);
                    }                    
                }
                catch
                {
                    /* do nothing */
                }
            }

            // Reached for variables without a parent node, for other origins, and after any
            // exception above.
            return null;
        }

        /// <summary>
        /// Communication variable access attributes.
        /// </summary>
        public ValueAccess Access
        {
            get
            {
                // Items without a communication variable are treated as both readable and
                // writable.
                if (m_communication_variable != null)
                    return m_communication_variable.Access;
                return ValueAccess.Read | ValueAccess.Write;
            }
        }

        /// <summary>
        /// Engine variable
        /// </summary>
        public IVariable EngineVariable
        {
            get { return m_engine_variable; }
        }

        /// <summary>
        /// Communication variable
        /// </summary>
        public CommunicationVariable CommunicationVariable
        {
            get { return m_communication_variable; }
        }

        /// <summary>
        /// Variable parent node
        /// </summary>
        public FunctionNode ParentNode
        {
            get { return m_parent_node; }
        }

        /// <summary>
        /// Unique access guid
        /// </summary>
        public System.Guid AccessGUID
        {
            get { return m_access_guid; }
            set { m_access_guid = value; }
        }

        /// <summary>
        /// If variable is visible through OPC
        /// </summary>
        public bool OPCVisible
        {
            get { return m_opc_visible; }
            set { m_opc_visible = value; }
        }

        /// <summary>
        /// Variables storage name prefix
        /// </summary>
        public string VariableNamePrefix
        {
            get { return m_variable_name_prefix; }
            set { m_variable_name_prefix = value; }
        }

        /// <summary>
        /// Syncronisation root for this object
        /// </summary>
        public object SyncRoot
        {
            // External callers lock on this to group several state operations into one atomic
            // step.
            get { return m_writing_state_lock; }
        }

        /// <summary>
        /// Variable origin/type
        /// </summary>
        public VariableOrigin VariableOrigin
        {
            get { return m_variable_origin; }
        }

        /// <summary>
        /// Atomicaly get current variable writing state.
        /// </summary>
        public WritingState CurrentWritingState
        {
            get
            {
                lock (m_writing_state_lock)
                {
                    // An expired pending state is cleared lazily here, on read, because no timer
                    // does it.
                    if (m_writing_state != WritingState.None)
                    {
                        // WaitForWrite and WaitForRead both set a deadline; once it passes, the
                        // pending state is reported as None on the next query.
                        if (DateTime.UtcNow >= m_writing_state_waiting_expiration)
                        {
                            Debug.WriteLine($"Current writing state {m_writing_state_waiting_expiration} - {m_engine_variable.Name}, {m_writing_state}");

                            m_writing_state_waiting_expiration = DateTime.MinValue;
                            m_writing_state = WritingState.None;
                        }
                    }
                    else
                        m_writing_state_waiting_expiration = DateTime.MinValue;

                    // Returned inside the lock, so the caller sees the value after any expiry
                    // reset was applied.
                    return m_writing_state;
                }
            }
        } // end of property CurrentWritingState

        /// <summary>
        /// Change variables in item.
        /// Used for replacing variables.
        /// </summary>
        /// <param name="comm_var">Communication variable.</param>
        /// <param name="engine_var">Engine variable.</param>
        internal void SetVariables(CommunicationVariable comm_var, IVariable engine_var)
        {
            // The access guid and write state stay as they are; only the two variable references
            // change.
            m_communication_variable = comm_var;
            m_engine_variable = engine_var;
        }

        /// <summary>
        /// Reset state.
        /// </summary>
        public void ResetWriteState()
        {
            lock (m_writing_state_lock)
            {
                m_writing_state_waiting_expiration = DateTime.MinValue;
                m_writing_state = WritingState.None;
            }
        }

        /// <summary>
        /// Flag variable as waiting for write operation.
        /// </summary>
        public void WaitForWrite()
        {
            lock (m_writing_state_lock)
            {
                // A pending write is held for at most 15 seconds, measured in UTC so clock changes
                // for daylight saving cannot stretch it.
                m_writing_state_waiting_expiration = DateTime.UtcNow + TimeSpan.FromSeconds(15);
                m_writing_state = WritingState.WaitingForWrite;
            }
        }

        /// <summary>
        /// Flag variable as waiting for read operation.
        /// </summary>
        public void WaitForRead()
        {
            lock (m_writing_state_lock)
            {
                // A pending read is held for at most 15 seconds, measured in UTC.
                m_writing_state_waiting_expiration = DateTime.UtcNow + TimeSpan.FromSeconds(15);
                m_writing_state = WritingState.WaitingForRead;
            }
        }

        /// <summary>
        /// Clone variable with a new name.
        /// Clone can get a new GUID.
        /// </summary>
        /// <param name="generate_new_guid">Generate a new GUID for the clone.</param>
        /// <returns></returns>
        public VariableItem CloneSWItem(bool generate_new_guid)
        {
            // The clone always keeps the old GUID unless generate_new_guid is set.
            IVariable new_var = IVariable.CreateVariable(
                m_engine_variable,
                m_engine_variable.Name + "-Copy");

            if (generate_new_guid)
                new_var.GUID = System.Guid.NewGuid();

            // The clone is always a plain SW item with no communication variable or parent node,
            // whatever the source item was.
            return new VariableItem(new_var);
        }
    } // end of VariableItem
}
