/*
 * Type keys for solution items such as projects, code units, directories, hardware nodes,
 * configurations and saved-variable groups and collections, plus a separate set for hardware
 * server model items. The keys are plain strings compared by value, so two keys sharing one string
 * could not be told apart.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public static class SolutionItemKeys
	{
		public const string Project = "project";
		public const string Missing = "Missing";
		public const string CodeUnit = "codeunit";
		public const string Directory = "directory";
		public const string Deploy = "deploy";
		public const string DataSource = "dataSource";
		public const string Controller = "controller";
		public const string Channel = "channel";
		public const string Terminal = "terminal";
		public const string TerminalChannel = "terminalChannel";
		public const string TerminalAssignedDevice = "terminalAssignedDevice";
		public const string Device = "device";
		public const string DataPoint = "datapoint";
		public const string Configuration = "configuration";
		public const string Solution = "solution";
		public const string Group = "group";
		public const string SavedVariablnorvaTia = "savedvarsgroup";
		public const string SavedVariablesCollection = "savedvarscollection";
		public const string ProjectBuildConfiguration = "projectbuildconfiguration";
	}

	/// <summary>
	/// Hardware server model keys carry a hw.server prefix, so they never equal the plain channel,
	/// device and datapoint keys above.
	/// </summary>
	public static class SolutionItemKeysHwServerModel
	{
		public const string Channel = "hw.server.channel";
		public const string Device = "hw.server.device";
		public const string DataPoint = "hw.server.datapoint";
	}
}
