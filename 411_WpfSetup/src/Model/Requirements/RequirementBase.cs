using WpfSetup.Helpers;

namespace WpfSetup.Model.Requirements
{
	/// <summary>
	/// Shared base for all requirement checks. Callers go through Check(), so no exception from
	/// CheckInternal() reaches them.
	/// </summary>
	public abstract class RequirementBase : PropertyChangedNotifierBase
	{
		public abstract string Name { get; }

		public void Check()
		{
			LogController.Info($"Checking: {Name}");

			try
			{
				// Any exception raised here becomes an Unknown result. Hint is set before Result
				// so the hint is already current when Result raises its change.
				CheckInternal();
			}
			catch
			{
				Hint = Name + " cannot be checked due to internal error.";
				Result = RequirementResult.Unknown;
			}
		}

		public abstract void CheckInternal();
		/// <summary>
		/// Validation result
		/// </summary>
		public abstract RequirementResult Result { get; set; }

		/// <summary>
		/// Hint for a user when validation fails.
		/// </summary>
		public abstract string Hint { get; set; }
	}
}
