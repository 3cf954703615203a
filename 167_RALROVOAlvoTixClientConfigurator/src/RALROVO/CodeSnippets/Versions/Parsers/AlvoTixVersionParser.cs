/*
 * Formats a Version as four dotted numbers plus a derived form; for example, 1.2.5.1203 gives
 * "1.2.5.1203 (3.12.2005)".
 */
using System;
using System.Windows.Forms;

namespace RALROVO.CodeSnippets.Versions.Parsers
{
	internal abstract class AlvoTixVersionParser
	{
		public static string GetVersionText (System.Version version)
		{
			int vmajor		= version.Major;
			int vminor		= version.Minor;
			int vbuild		= version.Build;
			int vrevision	= version.Revision;
          
			return  vmajor + "." + vminor + "." + vbuild + "." + vrevision 
				+ " (" + (vrevision % 100) + "." + (vrevision / 100) + "." + (2000 + vbuild) + ")";
		}
	}
}
