/*
 * Wraps Newtonsoft.Json with one shared settings object, behind two public generic methods that
 * forward to private helpers.
 */
using Newtonsoft.Json;

namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteSupport
{
  public class NotificationsJson
  {
    /// <summary>
    /// Set once in the static constructor and never changed, so every call uses default settings.
    /// </summary>
    private static JsonSerializerSettings m_JsonSerializerSettings;

    static NotificationsJson()
    {
      m_JsonSerializerSettings = new JsonSerializerSettings();
    }

    public static string SerializeCustomObject<T>(T deserialized) where T : class
    {
      return Serialize(deserialized);
    }

    public static T DeserializeCustomObject<T>(string serialized) where T : class
    {
      return Deserialize<T>(serialized);
    }

    /// <summary>
    /// Formatting.None writes compact JSON with no line breaks.
    /// </summary>
    private static string Serialize<T>(T deserialized) where T : class
    {
      return JsonConvert.SerializeObject(deserialized, typeof(T), Formatting.None, m_JsonSerializerSettings);
    }

    private static T Deserialize<T>(string serialized) where T: class
    {
      // The "as T" cast returns null instead of throwing when the result is not a T, and JSON
      // "null" also yields null.
      return JsonConvert.DeserializeObject(serialized, typeof(T), m_JsonSerializerSettings) as T;
    }
  }
}
