using System;

namespace RALROVO.SCADA.Shared.Diagnostics
{
	/// <summary>
	/// Interface giving access to a global cancelation property.
	/// </summary>
    public interface IDiagCancelation
    {
		/// <summary>
		/// A date and time after when an operation shall be long enough to take and thus shall try to end rather quickly.
		/// </summary>
		DateTime? CancelAfter { get; set; }
	}
}
