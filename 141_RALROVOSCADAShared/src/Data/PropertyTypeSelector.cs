using System;

namespace RALROVO.SCADA.Shared.Data
{
	/// <summary>
	/// Types of properties that can be selected.
	/// </summary>
	[Flags]
    public enum PropertyTypeSelector
	{
		/// <summary>
		/// Value properties.
		/// </summary>
        Value = 1,

		/// <summary>
		/// Action properties.
		/// </summary>
        Action = 2,

		/// <summary>
		/// Both.
		/// </summary>
        Both = 3
	}
}
