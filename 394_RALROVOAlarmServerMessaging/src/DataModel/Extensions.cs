/*
 * Returns the configuration document owning a serializable node or a view; any other object, null
 * included, yields null.
 */
namespace RALROVO.AlarmServer.Messaging.DataModel
{
	public static class Extensions
	{
		public static ConfigurationDocument GetMsgDocument(this object target)
		{
			if (target is SerializableNodeBase)
			{
				return ((SerializableNodeBase)target).Document;
			}
			if (target is ViewBase)
			{
				return ((ViewBase)target).Document;
			}
			return null;
		}
	}
}
