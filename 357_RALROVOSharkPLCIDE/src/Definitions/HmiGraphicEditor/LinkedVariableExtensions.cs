/*
 * Returns the PathPreview of a linked variable's HmiLinkBase, or null when the variable or its
 * link is null.
 */
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.ValueEditors;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	public static class LinkedVariableExtensions
	{
		public static string GetVariablePath(this LinkedVariable var)
		{
			var link = var?.HmiLinkBase;
			return link?.PathPreview;
		}
	}
}
