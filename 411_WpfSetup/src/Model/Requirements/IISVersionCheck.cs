/*
 * Reads the IIS major and minor version numbers from the IIS registry key and accepts any
 * installation with major version 7 or higher. A found version below 7 yields an Error. A missing
 * key yields a Warning asking the user to check whether IIS is added.
 */
using Microsoft.Win32;
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using WpfSetup.Helpers;

namespace WpfSetup.Model.Requirements
{
	public class IISVersionCheck : RequirementBase, IRequirement
	{
		public override string Name => "IIS Version";

		private RequirementResult _Result;

		/// <summary>
		/// Validation result
		/// </summary>
		public override RequirementResult Result
		{
			get { return _Result; }
			set
			{
				_Result = value;
				RaisePropertyChanged(nameof(Result));
			}
		}

		private string _Note;

		public string Note
		{
			get { return _Note; }
			set
			{
				_Note = value;
				RaisePropertyChanged(nameof(Note));
			}
		}

		private string _Hint;

		/// <summary>
		/// Hint for a user when validation fails.
		/// </summary>
		public override string Hint
		{
			get { return _Hint; }
			set
			{
				_Hint = value;
				RaisePropertyChanged(nameof(Hint));
			}
		}

		public override void CheckInternal()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(StaticPaths.RegistryIISKey, false))
			{
				if (key != null)
				{
					// -1 is the default returned for a missing value and serves as the not-found
					// marker tested below. A stored value of another type makes the cast throw.
					int major = (int)key.GetValue("MajorVersion", -1);
					int minor = (int)key.GetValue("MinorVersion", -1);

					if (major != -1 && minor != -1)
					{
						// Example: MajorVersion 10 and MinorVersion 0 give version 10.0, which
						// passes with the hint "IIS Version 10.0 is supported.". Version 6.0 fails
						// the test.
						Version version = new Version(major, minor);

						if (version.Major >= 7)
						{
							Result = RequirementResult.Success;
							Hint = Name + " " + version + " is supported.";
						}
						else
						{
							Result = RequirementResult.Error;
							Hint = Name + " " + version + " is not supported.";
						}
					}


				}
				else
				{
					Result = RequirementResult.Warning;
					Hint = Name + " cannot be detected. Please check if IIS is added to your system.";
				}
			}
		}
	}
}
