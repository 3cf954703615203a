/*
 * Formats a Version as its four parts, followed by three values derived from Revision and Build.
 */
using System;

namespace RALROVO.CodeSnippets.Versions.Parsers
{
    abstract class AlvoTixVersionParser
    {
        public static string GetVersionText(Version version)
        {
            int Major = version.Major;
            int Minor = version.Minor;
            int Build = version.Build;
            int Revision = version.Revision;
            // For 1.2.23.1507 this gives "1.2.23.1507 (7.15.2023)", since 1507 % 100 is 7 and 1507
            // / 100 is 15.
            return string.Format("{0}.{1}.{2}.{3} ({4}.{5}.{6})",
                Major, Minor, Build, Revision, Revision % 100, Revision / 100, 2000 + Build);
        }
    }
}
