/*
 * Holds shared tag names: string constants for places that take a plain tag string, and single-tag
 * TraceTags sets for engines and severities that are built once in static fields so every caller
 * reuses the same instances.
 */
using RALROVO.Core.Logging;

namespace RALROVO.Core.Logging
{
	public static class SharkIdeInfTraceTags
	{
		/// <summary>
		/// Where a TraceTags is expected, any of these strings converts to a one-tag set through
		/// the implicit operator on TraceTags.
		/// </summary>
		public const string Module = "module";
		public const string ModelDeclaration = "modeldeclaration";
		public const string Declaration = "declaration";
		public const string OnModuleChange = "onmodulechange";
		public const string Menu = "menu";
		public const string Command = "command";
		public const string Event = "event";
		public const string Task = "task";
		public const string Handler = "handler";
		public const string Statistics = "statistics";
		public const string Service = "service";

		/// <summary>
		/// To combine these sets, use TraceTags.Union or UnionWith. UnionWith clones before adding,
		/// so these shared sets are not changed.
		/// </summary>
		public static readonly TraceTags BuildEngine = TraceTags.Create("build");
		public static readonly TraceTags SearchEngine = TraceTags.Create("search");
		public static readonly TraceTags RuntimeEngine = TraceTags.Create("runtime");
		public static readonly TraceTags DeployEngine = TraceTags.Create("deploy");
		// The debug engine's (371's port monitor, 424's address view) and the validation's (424's table import,
		// 312, 332) traces, as the engines above
		public static readonly TraceTags DebugEngine = TraceTags.Create("debug");
		public static readonly TraceTags ValidationEngine = TraceTags.Create("validation");

		/// <summary>
		/// Example: new FilterByTagsFilter("errors") passes events whose current tags include
		/// errors.
		/// </summary>
		public static readonly TraceTags Errors = TraceTags.Create("errors");
		public static readonly TraceTags Information = TraceTags.Create("information");
		public static readonly TraceTags Warnings = TraceTags.Create("warnings");
	}
}
