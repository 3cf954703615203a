/*
 * Section type used for unknown sections; its second and third passes do nothing, so no references
 * are resolved for it.
 */
namespace RALROVO.SharkPLC.ImageParser
{
	/// <summary>
	/// Dummy section for unknown sections
	/// </summary>
	public sealed class DummySection : Section
	{
		#region Section-specific functions
		internal override void SecondPass()
		{
			// Noop
		}

		internal override void ThirdPass()
		{
			// Noop
		}
		#endregion
	}
}
