/*
 * Output terminal that adds an Essential flag, false by default, and an Int64Variable holding the
 * output mode. A fresh mode variable is created for each terminal, and the setter can replace it.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.EvaluationEngine.FBD.Terminals
{
	public class OutputTerminal : Terminal
	{
		private bool m_essential;
		private Int64Variable m_output_mode;

		public bool Essential
		{
			set
			{ 
				m_essential = value;
			}
			get
			{
				return m_essential;
			}
		}

		public Int64Variable OutputMode
		{
			get
			{
				return m_output_mode;
			}

			set
			{
				m_output_mode = value;
			}
		}

		public OutputTerminal(TerminalParameters parameters)
			: base(parameters)
		{
			m_essential = false;

			// The mode variable is named after the terminal plus "_man_mode", has an empty unit
			// and value 0, and uses the terminal's parent node.
			m_output_mode = new Int64Variable(parameters.Name + "_man_mode", "", 0, parameters.ParentNode);
            m_output_mode.ValueAttrs = ValueAttributes.NowAndGood;
		} // Constructor

	} // class OutputTerminal
}
