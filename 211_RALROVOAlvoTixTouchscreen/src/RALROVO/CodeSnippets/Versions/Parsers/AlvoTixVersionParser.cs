using System;

namespace RALROVO.CodeSnippets.Versions.Parsers
{
	/// <summary>
	/// Formats a Version as text based on AlvoTix's versioning scheme (i.e. major.minor.year.time, where time holds month and day).
	/// </summary>
	abstract class AlvoTixVersionParser
	{
		public static string GetVersionText(Version version) 
		{
			int major = version.Major;
			int minor = version.Minor;

			int year = version.Build;
			int time = version.Revision;

			// Revision packs month and day as month*100+day; 1225 gives day 25, month 12.
			int day = time%100;
			int month = time/100;

			// Build is years since 2000, so 2.1.15.1225 reads "2.1.15.1225 (25.12.2015)".
			return String.Format("{0}.{1}.{2}.{3} ({4}.{5}.{6})", major, minor, year, time, day, month, 2000+year);
		}
	}
}
