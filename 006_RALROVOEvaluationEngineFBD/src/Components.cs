using System;

namespace RALROVO.EvaluationEngine.FBD
{
	#region Global .NET delegates

	/// <summary>
	/// Simple delegate used by serialization process.
	/// </summary>
	public delegate void SetSaveRequestDelegate(System.TimeSpan save_delay);
	#endregion


}
