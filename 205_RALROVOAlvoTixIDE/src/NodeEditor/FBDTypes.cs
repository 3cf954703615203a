using System;
using System.Collections;
using RALROVO.EvaluationEngine.FBD.UI;
using RALROVO.AlvoTix.IDE.Projects;
using RALROVO.AlvoTix.IDE.MDIForms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;

namespace RALROVO.AlvoTix.IDE.NodeEditor
{
	// the runtime's Auxiliary (XML and type helpers), not the IDE's Auxiliary namespace
	using Auxiliary = RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary;
	/// <summary>
    /// A class that is used to keep track of terminal settings
    /// while Property Editor is being used.
	/// </summary>
    public class TerminalSettings
	{
        RALROVO.EvaluationEngine.FBD.UI.IFBDEditor m_editor;
        PLCProject m_project;
        Terminal m_terminal;
        private bool m_opc_visible;

        /// <summary>
		/// Returns the name of the terminal.
		/// </summary>
		public string Name
		{
			get{ return m_terminal.Name; }
		}
		/// <summary>
		/// Returns / sets the unit of the terminal.
		/// </summary>
		public string Unit
		{
            get{ return m_terminal.DefaultValue == null ? "" : m_terminal.DefaultValue.Unit; }
            set
            {
                // Setting the unit is silently ignored when the terminal has no default value,
                // which matches the getter returning an empty string in that case.
                if (m_terminal != null && m_terminal.DefaultValue != null)
                {
                    // Only output terminals carry an attached variable; its unit is updated too,
                    // so the variable and the default value keep the same unit.
                    OutputTerminal output_terminal = Terminal.SafeTypeCastToOutputTerminal(m_terminal);
                    if (output_terminal != null)
                    {
                        output_terminal.AttachedVariable.Unit = value;
                    }
                    m_terminal.DefaultValue.Unit = value;
                }
            }
		}
		/// <summary>
		/// Returns the type of the terminal.
		/// </summary>
		public string Type
		{
            // A terminal without a default value has no type and reads as an empty string.
            get{ return m_terminal.DefaultValue == null ? "" : Auxiliary.GetTypeString(m_terminal.DefaultValue.UnderlyingType); }
		}
		/// <summary>
		/// Returns / sets the description of the terminal.
		/// </summary>
		public string Description 
		{
			get
			{
				if(m_editor != null) 
				{
					// The description comes from the editor and not from the terminal. It is
					// looked up by parent node and terminal name, and a missing description is
					// returned as an empty string.
					string result = m_editor.GetTerminalDescription(m_terminal.ParentNode, m_terminal.Name);
					if(result == null) result = "";
					return result;
				} 
				else return "";
			}
		}

        /// <summary>
		/// Returns or sets the EditingStatus string for the 
		/// terminal.
		/// </summary>
		public string EditingStatus
		{
            get
            {
                return m_terminal.Status.ToString();
            }
			set
			{
                // Parsing ignores case, so "active" and "Active" give the same status. A name that
                // is not a TerminalStatus member makes Enum.Parse throw ArgumentException.
                m_terminal.Status = (TerminalStatus)Enum.Parse(typeof(TerminalStatus), value, true);
			}
		}

		/// <summary>
		/// Gets / sets the output mode of an output terminal. 
		/// Setting has no effect if the terminal is not an output terminal.
		/// </summary>
		public long OutputMode
		{
			get
			{
                OutputTerminal terminal = Terminal.SafeTypeCastToOutputTerminal(m_terminal);
                // A terminal that is not an output terminal reads as 0 (Automatic).
                return terminal == null ? 0 : terminal.OutputMode.GetInt64Value();
			}
			set
			{
                OutputTerminal terminal = Terminal.SafeTypeCastToOutputTerminal(m_terminal);
                // The new mode is written and committed only when it differs from the current one,
                // so assigning an unchanged value does nothing.
                if (terminal != null && terminal.OutputMode.GetInt64Value() != value)
                {
                    VariablesEditor.SetValue(m_project, terminal.OutputMode, value, true);
                    // The value is committed right after it is set so that the change takes effect
                    // at once.
                    terminal.OutputMode.CommitValue(true, true);
                }
			}
		}
		/// <summary>
		/// Is the slave terminal negated?
		/// </summary>
		public bool NOTed
		{
            get
            {
                SlaveTerminal st = Terminal.SafeTypeCastToSlaveTerminal(m_terminal);
                // A terminal that is not a slave terminal always reads as not negated, and setting
                // the value on it has no effect.
                return st == null ? false : st.Negated;
            }
			set
			{
                SlaveTerminal st = Terminal.SafeTypeCastToSlaveTerminal(m_terminal);
                if (st != null)
                {
                    st.Negated = value;
                }
			}
		}

        /// <summary>
        /// Is this terminal accessible via OPC?
        /// </summary>
        public bool OPCVisible
        {
            get { return m_opc_visible; }
            // This flag is stored only in this wrapper and is not written to the terminal.
            set { m_opc_visible = value; }
        }

        /// <summary>
		/// Is the default value for the terminal (only for master terminals).
		/// </summary>
        public IVariable DefaultValue
		{
            get { return m_terminal.DefaultValue; }
            set { m_terminal.DefaultValue = value; }
		}


        /// <summary>
        /// The terminal, which is being edited.
        /// </summary>
        public Terminal EditedTerminal
        {
            get { return m_terminal; }
        }

        /// <summary>
        /// The status of terminal, which is being edited.
        /// </summary>
        public TerminalStatus TerminalStatus
        {
            get { return m_terminal.Status; }
        }

        public TerminalSettings(Terminal terminal, bool opc_visible, PLCProject project, RALROVO.EvaluationEngine.FBD.UI.IFBDEditor editor)
        {
            m_terminal = terminal;
            m_opc_visible = opc_visible;
            m_project = project;
            m_editor = editor;
        }
    }

    /// <summary>
    /// A class that is used to keep track of terminal settings for
    /// all terminals.
    /// </summary>
    public class TerminalData : IEnumerable
    {
        private ArrayList m_terminal_settings;

        public TerminalData()
		{
            m_terminal_settings = new ArrayList();
        }

        /// <summary>
        /// This returns the live list itself, so changes made through it also change what the
        /// enumerator yields.
        /// </summary>
        public ArrayList DataList
        {
            get { return m_terminal_settings; }
        }

        public void AddTerminalSettings(TerminalSettings settings)
        {
            m_terminal_settings.Add(settings);
        }

        #region IEnumerable Members

        public System.Collections.IEnumerator GetEnumerator()
        {
            return m_terminal_settings.GetEnumerator();
        }

        #endregion
    }
}
