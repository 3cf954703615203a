namespace RALROVO.EvaluationEngine.FBD.Terminals
{
	/// <summary>
	/// Terminal of a node that stands for a terminal of an inner node; its name is the dotted
	/// path to the inner terminal ("Inner.Sub.X").
	/// </summary>
	public class TransparentTerminal : Terminal
	{
		private Terminal m_inner_terminal;

		public TransparentTerminal(TerminalParameters parameters, Terminal inner_terminal) : base(parameters)
		{
			m_inner_terminal = inner_terminal;
		}

		public Terminal InnerTerminal
		{
			get { return m_inner_terminal; }
		}

		/// <summary>
		/// The path part of the name without the inner terminal's own name ("Inner.Sub"), "" when none.
		/// </summary>
		public string GetDottedPathToInnerTerminal()
		{
			int end = Name.LastIndexOf(SafeTypeCastToBasicTerminal(this).Name) - 1;
			return end > 0 ? Name.Substring(0, end) : "";
		}
	}
}
