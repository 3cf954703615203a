/*
 * Carries an opaque caller object through a transfer; GetRawUserData unwraps it and turns a null
 * wrapper into null.
 */
namespace RALROVO.Core.RemoteAccess
{
	/// <summary>
	/// We need to make sure that what we get from service is correct type - we cannot just pass any string back
	/// </summary>
	public class TransferUserStateWrapper
	{
		public object UserState;

		public static object GetRawUserData(TransferUserStateWrapper wrapper)
		{
			return wrapper != null ? wrapper.UserState : null;
		}

		public TransferUserStateWrapper(object userState)
		{
			UserState = userState;
		}
	}
}
