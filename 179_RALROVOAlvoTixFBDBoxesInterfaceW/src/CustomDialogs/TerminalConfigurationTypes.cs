#define DEBUG


namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.CustomDialogs
{
	/// <summary>
	/// Summary description for TerminalConfiguration.
	/// </summary>
	/// Base Class
	public abstract class TerminalConfiguration
    {
		/// <summary>
		/// Shared by input and output terminal settings; both fields start as null and false.
		/// </summary>
		private string m_Name;
		private bool m_Status;

		public string Name{get{return m_Name;} set {m_Name=value;}}
		public bool Status{get{return m_Status;} set {m_Status=value;}}

		protected TerminalConfiguration() 
		{
		}
	}

	///End Base Class

	///Input Terminal Configuration
	public class InputTerminalConfiguration:TerminalConfiguration
	{
		/// <summary>
		/// Default false until set.
		/// </summary>
		private bool m_NOTed;

		public bool NOTed{get{return m_NOTed;} set {m_NOTed=value;}}
	}
	///End Input Terminal Configuration

	///Output Terminal Configuration
	public class OutputTerminalConfiguration:TerminalConfiguration
	{
		/// <summary>
		/// ManualValue is an int and starts at 0. Manual, OPCVisible and ManualValue are
		/// independent, and nothing here ties them together.
		/// </summary>
		private int m_ManualValue;
		private bool m_Manual;
		private bool m_OPCVisible;

		public int ManualValue{get{return m_ManualValue;} set {m_ManualValue=value;}}
		public bool Manual{get{return m_Manual;} set {m_Manual=value;}}
		public bool OPCVisible{get{return m_OPCVisible;} set {m_OPCVisible=value;}}
	}
	///End Output Terminal Configuration
}
