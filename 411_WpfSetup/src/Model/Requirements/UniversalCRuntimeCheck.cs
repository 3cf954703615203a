/*
 * Looks for the Universal C Runtime on disk. It first checks for the runtime DLL in the Windows 10
 * SDK redistributable folder that matches the operating system's bitness, then for ucrtbase.dll in
 * the system directory. Finding either file gives Success, and finding neither gives Error. Note
 * is filled in only on a 32-bit operating system, where it records the file found or the path
 * searched.
 */
using Microsoft.Win32;
using System;
using WpfSetup.Helpers;

namespace WpfSetup.Model.Requirements
{
	public class UniversalCRuntimeCheck : RequirementBase, IRequirement
	{
		public override string Name => "Universal C Runtime";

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
			//C:\Program Files (x86)\Windows Kits\10\Redist\ucrt\DLLs\x64
			string PathToWindows10SdkFolder = Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%");

			// The choice between the x64 and x86 redistributable folders follows the bitness of
			// the operating system, not the bitness of this process.
			if (Environment.Is64BitOperatingSystem)
			{
				bool IsWindows10SdkInstalled_64 = System.IO.File.Exists(PathToWindows10SdkFolder + "\\Windows Kits\\10\\Redist\\ucrt\\DLLs\\x64\\api-ms-win-crt-runtime-l1-1-0.dll");

				if (IsWindows10SdkInstalled_64)
				{
					Hint = Name + " is installed.";
					Result = RequirementResult.Success;
				}
				else
				{
					// This fallback handles the case where the SDK copy is absent but the runtime
					// is present in the system directory.
					if(System.IO.File.Exists(System.IO.Path.Combine(Environment.SystemDirectory, "ucrtbase.dll")))
					{
						Hint = Name + " is installed.";
						Result = RequirementResult.Success;
					}	
					else
					{
						Hint = Name + " is not installed.";
						Result = RequirementResult.Error;
					}
				}
			}
			else
			{
				bool IsWindows10SdkInstalled_32 = System.IO.File.Exists(PathToWindows10SdkFolder + "\\Windows Kits\\10\\Redist\\ucrt\\DLLs\\x86\\api-ms-win-crt-runtime-l1-1-0.dll");

				if (IsWindows10SdkInstalled_32)
				{
					Note = "api-ms-win-crt-runtime-l1-1-0.dll";
					Hint = Name + " is installed.";
					Result = RequirementResult.Success;
				}
				else
				{
					if (System.IO.File.Exists(System.IO.Path.Combine(Environment.SystemDirectory, "ucrtbase.dll")))
					{
						Hint = Name + " is installed.";
						Result = RequirementResult.Success;
						// Note records which path satisfied the check, so the user can see where
						// the runtime was found.
						Note = "Searched path: " + System.IO.Path.Combine(Environment.SystemDirectory, "ucrtbase.dll");
					}
					else
					{
						Hint = Name + " is not installed.";
						Result = RequirementResult.Error;
						// Only the SDK path is written to Note here, although the system directory
						// was also searched.
						Note = "Searched path: "+ PathToWindows10SdkFolder + "\\Windows Kits\\10\\Redist\\ucrt\\DLLs\\x86\\api-ms-win-crt-runtime-l1-1-0.dll";
					}
				}
			}
		}
	}
}
