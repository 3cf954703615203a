using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RALROVO.Core.Time
{
	/// <summary>
	/// Maps zone names to TimeZoneInfo once, in the static constructor; the maps are never changed
	/// afterwards.
	/// </summary>
	public static class TimeZoneHub
	{
		private static Dictionary<string, TimeZoneInfo> m_TimeZoneDefinitions;
		private static string[] m_UnknownTimeZones;

		public static String[] UnknownTimeZones { get { return m_UnknownTimeZones; } }
		public static IEnumerable<String> TimeZoneNames { get { return m_TimeZoneDefinitions.Keys; } }

		static TimeZoneHub()
		{
			Initialize();
		}

		private static void Initialize()
		{
			m_TimeZoneDefinitions = new Dictionary<string, TimeZoneInfo>();

			PlatformID pid = Environment.OSVersion.Platform;
			// On Unix and macOS the system zone ids are used as they are, and UnknownTimeZones
			// stays null.
			if (pid == PlatformID.Unix || pid == PlatformID.MacOSX)
			{
				InitForLinux();
				return;
			}
			InitForWindows();
		}

		private static void InitForLinux()
		{
			var timeZones = TimeZoneInfo.GetSystemTimeZones();
			foreach (var timeZone in timeZones)
				m_TimeZoneDefinitions[timeZone.Id] = timeZone;
		}

		private static void InitForWindows()
		{
			// On Windows, aliases come from the embedded CLDR windowsZones resource: each mapZone
			// element's "other" attribute is the Windows zone id, and "type" is a space-separated
			// list of aliases.
			using (var stream = typeof(TimeZoneHub).GetTypeInfo().Assembly.GetManifestResourceStream("RALROVO.Core.Time.CldrTimeZoneMapping.xml"))
			{
				System.Xml.Linq.XElement dataNode = System.Xml.Linq.XDocument.Load(stream).Element("supplementalData");
				// A resource missing the expected elements leaves the map empty without any error.
				if (dataNode == null)
					return;
				dataNode = dataNode.Element("windowsZones");
				if (dataNode == null)
					return;
				dataNode = dataNode.Element("mapTimezones");
				if (dataNode == null)
					return;
				List<string> unknown = new List<string>();
				foreach (System.Xml.Linq.XElement mapNode in dataNode.Elements())
				{
					try
					{
						var tzi = TimeZoneInfo.FindSystemTimeZoneById(mapNode.Attribute("other").Value);
						// Later entries overwrite earlier ones for the same alias.
						foreach (var alias in mapNode.Attribute("type").Value.Split())
							m_TimeZoneDefinitions[alias] = tzi;
					}
					catch
					{
						unknown.Add(mapNode.Attribute("other").Value);
					}
				}
				if (unknown.Count > 0)
					m_UnknownTimeZones = unknown.ToArray();
				else
					m_UnknownTimeZones = null;
			}
		}

		/// <summary>
		/// Finds a timezone by its ID
		/// </summary>
		/// <param name="timeZoneId">TimeZone ID - for example Europe/Vienna</param>
		/// <returns>TimeZone info for the timezone ID</returns>
		public static TimeZoneInfo FindZone(String timeZoneId)
		{
			// The exception text lists every known id, so it can grow long.
			if (!m_TimeZoneDefinitions.TryGetValue(timeZoneId, out TimeZoneInfo tzInfo))
				throw new ArgumentException($"Invalid time zone: {timeZoneId}; OS: {Environment.OSVersion.Platform}; Available timezones: {String.Join(";", m_TimeZoneDefinitions.Keys)}");
			return tzInfo;
		}

		/// <summary>
		/// Gets the TimeZone ID by a specified TimeZoneInfo
		/// </summary>
		/// <param name="tzi">TimeZone info</param>
		/// <returns>TimeZone ID for the timezone info</returns>
		public static string GetTimeZoneIdByWindowsZone(TimeZoneInfo tzi)
		{
			// Several aliases can point to the same zone; the first one in dictionary enumeration
			// order is returned.
			var sys = m_TimeZoneDefinitions.FirstOrDefault(i => i.Value.Id == tzi.Id);
			if (sys.Value == null)
				throw new ArgumentException("Non existing TimeZoneInfo specified");

			return sys.Key;
		}

		/// <summary>
		/// Checks if the specified timezone id does exist
		/// </summary>
		/// <param name="timeZoneId">Timezone id to check</param>
		/// <returns>True if the specified timezone id exists; othwerwise flase</returns>
		public static bool ZoneExists(String timeZoneId)
		{
			return m_TimeZoneDefinitions.ContainsKey(timeZoneId);
		}
	}
}
