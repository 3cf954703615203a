/*
 * Checks whether the current Windows identity belongs to the built-in Administrators role and sets
 * Result, Note and Hint accordingly.
 */
using System.Security.AccessControl;
using System.Security.Principal;
using WpfSetup.Helpers;

namespace WpfSetup.Model.Requirements
{
	public class IsUserAdministratorCheck : RequirementBase, IRequirement
	{
		public override string Name => "Administrator rights";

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
			// This default Hint stays in place when the user is not an administrator, because only
			// the success branch replaces it.
			Hint = "Current user has administrator rights in your Operating System";

			WindowsIdentity identity = WindowsIdentity.GetCurrent();
			WindowsPrincipal principal = new WindowsPrincipal( identity );

			// The role test is made against the identity of the process running this code, as
			// returned by WindowsIdentity.GetCurrent.
			bool isAdmin = principal.IsInRole( WindowsBuiltInRole.Administrator );

			if( isAdmin )
			{
				Result = RequirementResult.Success;
				// The chained assignment stores the same text in both Hint and Note.
				Note = Hint = "Current user is administrator.";
			}
			else
			{
				Result = RequirementResult.Error;
				Note = "Current user is not administrator.";
			}
		}
	}
}
