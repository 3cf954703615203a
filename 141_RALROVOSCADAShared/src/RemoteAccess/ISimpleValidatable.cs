namespace RALROVO.SCADA.Shared.RemoteAccess
{
	/// <summary>
	/// rozhraní pro jednoduchou validaci tříd
	/// </summary>
	public interface ISimpleValidatable
	{
		/// <summary>
		/// Validates the object and reports problems to the validator; path names where the object
		/// sits for messages.
		/// </summary>
		void SimpleValidate(string path, SimpleValidator validator);
	}
}
