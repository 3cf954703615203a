/*
 * Detects the .NET Core SDK by running "dotnet --version" through cmd.exe without a window and
 * parsing its output as a Version. Any output with major version 2 or higher passes. CheckInternal
 * sets Result and Hint together on every path it reaches, and each setter raises a change
 * notification for bound views.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Linq;
using WpfSetup.Helpers;

namespace WpfSetup.Model.Requirements
{
	public class DotNetCoreCheck : RequirementBase, IRequirement
	{
		public override string Name => ".Net Core SDK";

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
				RaisePropertyChanged( nameof(Result) );
			}
		}

		private string _Note;

		public string Note
		{
			get { return _Note; }
			set
			{
				_Note = value;
				RaisePropertyChanged( nameof(Note) );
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
				RaisePropertyChanged( nameof(Hint) );
			}
		}

		/// <summary>
		/// Holds the version parsed from the command output. It stays unset when the command writes
		/// to standard error or its output cannot be parsed.
		/// </summary>
		private Version _version;

		public override void CheckInternal()
		{
			try
			{
				Process process = new Process();
				process.StartInfo.FileName = "cmd.exe";
				process.StartInfo.Arguments = "/c dotnet --version";
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.RedirectStandardOutput = true;
				process.StartInfo.RedirectStandardError = true;
				process.StartInfo.CreateNoWindow = true;
				process.Start();

				// syncronously read the standard output of the spawned process. 
				string consoleOutput = process.StandardOutput.ReadToEnd().Trim();
				// Standard error is read only after standard output has been read to its end. Any
				// text on it sends the check to the Error branch below, even when a version was
				// also printed.
				string error = process.StandardError.ReadToEnd();

				process.Dispose();

				if( string.IsNullOrEmpty( error ) && consoleOutput.Count() > 0 )
				{
					try
					{
						// Example: output "2.1.403" parses to major 2 and succeeds, while "1.0.4"
						// parses but fails the major check. A suffix such as "2.2.100-preview"
						// makes the constructor throw, so control falls to the catch block.
						_version = new Version( consoleOutput );

						if( _version.Major >= 2 )
						{
							Result = RequirementResult.Success;
							Hint = Name + " " + _version + " is supported.";
						}
						else
						{
							Result = RequirementResult.Error;
							Hint = "Minimum major version of " + Name + " is 2.x";
						}
					}
					catch
					{
						LogController.Warning( $"Cannot parse {Name} version." );

						// Try to parse with version 2.x
						if( consoleOutput.StartsWith( "2." ) )
						{
							// Text that cannot be parsed but still starts with "2." gives only a
							// Warning, because the major version looks acceptable but cannot be
							// confirmed.
							Result = RequirementResult.Warning;
							Hint = "Installed version of " + Name + " is probably " + consoleOutput + ". Please make sure that " + Name + " is part of your system.";
						}
						else
						{
							Result = RequirementResult.Error;
							Hint = Name + " cannot be automaticaly detected. Please check manualy.";
						}
					}
				}
				else
				{
					Result = RequirementResult.Error;
					Hint = Name + " was not detected as a part of your system.";
				}

			}
			catch
			{
				// This is reached if the process cannot be started or reading its streams throws.
				// It reports Unknown rather than Error, because nothing about the SDK could be
				// learned.
				Result = RequirementResult.Unknown;
				Hint = "Cannot detect " + Name + ".";
			}
		}
	}
}
