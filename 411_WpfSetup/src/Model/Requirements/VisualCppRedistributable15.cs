/*
 * Passes when any Visual C++ Redistributable entry has major version 14 or higher, and reports the
 * highest version found in the hint.
 */
using System.Linq;

namespace WpfSetup.Model.Requirements
{
	class VisualCppRedistributable15 : RequirementBase, IRequirement
	{
		public override string Name => "C++ Redistributable 15";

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

		public override void CheckInternal()
		{
			VisualCppRedistributable instance = new VisualCppRedistributable();

			if( instance.RequirementVersions.Any( v => v.Version.Major >= 14 ) )
			{
				 // The highest version across all entries is taken. Because one entry already has
				 // major 14 or more, the maximum does too. Example: entries 11.0.61030 and
				 // 14.16.27012 report 14.16.27012.
				 var version = instance.RequirementVersions.OrderByDescending( rv => rv.Version ).First().Version;

				Hint = Name + " was detected in version " + version;
				Result = RequirementResult.Success;
			}
			else
			{
				Hint = Name + " was not detected.";
				Result = RequirementResult.Error;
			}
		}
	}
}
