/*
 * Declares one string constant, DataPointAutogenPropertyTriggerKey, as a shared key that other
 * code can refer to by name instead of repeating the literal.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Data;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.ExecutableImage;
using static RALROVO.SharkPLC.Compiler.STLib.Library;



namespace RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules
{
	public static class AutogenPropertyKeys
	{
		/// <summary>
		/// The value is the same text as the constant's name.
		/// </summary>
		public const string DataPointAutogenPropertyTriggerKey = "DataPointAutogenPropertyTriggerKey";
	}
}
