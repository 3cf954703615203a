/*
 * Passes when any Visual C++ Redistributable entry found by VisualCppRedistributable has major
 * version 11, regardless of platform or release year.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using WpfSetup.Helpers;

namespace WpfSetup.Model.Requirements
{
	public class VisualCppRedistributable12 : RequirementBase, IRequirement
	{
		public override string Name => "C++ Redistributable 12";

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
			// Each call builds a new instance, so the registry is scanned again every time the
			// check runs.
			VisualCppRedistributable instance = new VisualCppRedistributable();

			// Example: an entry parsed as 11.0.61030 passes. Entries with 14.x versions, and
			// entries whose version failed to parse as 0.0, do not.
			if( instance.RequirementVersions.Any( v => v.Version.Major == 11 ) )
			{
				Result = RequirementResult.Success;
				Hint = Name + " was detected.";
			}
			else
			{
				Result = RequirementResult.Error;
				Hint = Name + " is not part of your system.";
			}
		}
	}
}
