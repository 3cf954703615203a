/*
 * Builds a list of installed Visual C++ Redistributable packages once, at construction. It scans
 * the subkeys of the installer dependencies registry key and parses each DisplayName with a
 * regular expression. The requirement checks create an instance and query RequirementVersions, and
 * the list is not refreshed afterwards.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using WpfSetup.Helpers;

namespace WpfSetup.Model.Requirements
{
	public class VisualCppRedistributable
	{
		private List<RequirementVersion> _RequirementVersions;
		public List<RequirementVersion> RequirementVersions => _RequirementVersions;

		public VisualCppRedistributable()
		{
			_RequirementVersions = GetRegistryKeyCollection();
		}

		private Platform GetPlatform( string platform )
		{
			switch( platform )
			{
				case "(x64)":
					return Platform.x64;
				case "(x86)":
					return Platform.x86;
				default:
					return Platform.NotSpecified;
			}
		}

		private Version GetVersion( string version )
		{
			try
			{
				return new Version( version );
			}
			catch
			{
				// A version that cannot be parsed becomes 0.0 instead of throwing, so such an
				// entry never matches a major-version test.
				return new Version();
			}
		}

		private int GetReleaseYear( string year )
		{
			if( int.TryParse( year, out int result ) )
			{
				return result;
			}

			return 0;
		}

		private List<RequirementVersion> GetRegistryKeyCollection()
		{
			RegistryKey dependenciesKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\Installer\Dependencies");

			List<RequirementVersion> list = new List<RequirementVersion>();
			foreach( string s in dependenciesKey.GetSubKeyNames() )
			{

				RegistryKey subKey = dependenciesKey.OpenSubKey(s);

				string v = (string)subKey.GetValue("DisplayName");

				if( v != null )
				{
					// Example: "Microsoft Visual C++ 2015 Redistributable (x64) - 14.0.23026"
					// yields year 2015, platform x64 and version 14.0.23026. Entries without a
					// matching DisplayName are skipped.
					Match match = Regex.Match(v, @"Microsoft Visual C\+\+ (?<year>\d+) Redistributable (?<platform>\(x\d+\)) - (?<version>\d\d?.\d\d?.\d+)");

					if( match.Success )
					{
						RequirementVersion item = new RequirementVersion()
						{
							Name = v,
							Platform = GetPlatform(match.Groups["platform"].Value),
							Version = GetVersion(match.Groups["version"].Value),
							ReleaseYear = GetReleaseYear(match.Groups["year"].Value)
						};

						list.Add(item);
					}
				}
			}

			return list;
		}
	}
}
