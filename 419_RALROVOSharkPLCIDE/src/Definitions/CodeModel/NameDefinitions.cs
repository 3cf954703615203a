/*
 * Obsolete constants naming a transform program and its hidden namespace.
 */
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
	[Obsolete]
	public static class NameDefinitions
	{
		public const string TransfomationProgramName = "transform";
		public const string TransformationNamespace = "HW_hidden";
	};
}
