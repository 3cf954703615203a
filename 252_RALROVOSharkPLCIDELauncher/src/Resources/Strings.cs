/*
 * Localized UI texts for the launcher, each translated again on every read.
 */
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Launcher.Resources
{
public static class Strings
{
public static string Title { get { return GT._("Zalnofen IDE Launcher"); } }

public static string VersionColon { get { return GT._("Version:"); } }

public static string Ok { get { return GT._("OK"); } }
public static string Cancel { get { return GT._("Cancel"); } }
}
}
