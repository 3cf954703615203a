namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public static class ProtocolKind
	{
		/// <summary>
		/// Protocol kind names, compared as strings.
		/// </summary>
		public const string Link = "link";
		public const string Communication = "communication";
		/// <summary>
		/// Same as the Communication, except keeps value in the internal representation of the server,
		/// not converted according to endiannes etc..
		/// </summary>
		public const string ServerCommunication = "servercommunication";
		public const string Terminal = "terminal";
		public const string TerminalChannel = "terminalChannel";
		public const string DataSource = "dataSource";
	}
}
