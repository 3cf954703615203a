/*
 * Builds a lookup from zone names to TimeZoneInfo once, in the static constructor, and answers
 * every query from it. On Unix or macOS the keys are the system's own zone ids. On other platforms
 * an embedded CLDR mapping is read instead: each name in an element's type attribute maps to the
 * Windows zone named by its other attribute. Windows names the OS cannot resolve go into
 * UnknownTimeZones. GetTimeZoneIdByWindowsZone maps a zone back to a name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace RALROVO.Core.Time
{
	public static class TimeZoneHub
	{
		/// <summary>
		/// Names favored by GetTimeZoneIdByWindowsZone when several names map to the same zone.
		/// </summary>
		private static HashSet<string> m_PreferredTimeZoneIds =
			new HashSet<string> { "Europe/London", "Europe/Berlin", "Europe/Prague", "Europe/Paris", "Europe/Warsaw", "Europe/Athens" };

		private static Dictionary<string, TimeZoneInfo> m_TimeZoneDefinitions;
		/// <summary>
		/// Stays null on the Unix path and when every mapped Windows zone resolved.
		/// </summary>
		private static string[] m_UnknownTimeZones;

		static TimeZoneHub()
		{
			Initialize();
		}

		public static string[] UnknownTimeZones
		{
			get { return m_UnknownTimeZones; }
		}

		public static IEnumerable<string> TimeZoneNames
		{
			get { return m_TimeZoneDefinitions.Keys; }
		}

		private static void Initialize()
		{
			m_TimeZoneDefinitions = new Dictionary<string, TimeZoneInfo>();
			var plaftormId = Environment.OSVersion.Platform;

			if (plaftormId == PlatformID.Unix || plaftormId == PlatformID.MacOSX)
			{
				InitForLinux();
			}
			else
			{
				InitForWindows();
			}
		}

		private static void InitForLinux()
		{
			foreach (var tz in TimeZoneInfo.GetSystemTimeZones())
			{
				// Indexer assignment lets a repeated id overwrite instead of throwing.
				m_TimeZoneDefinitions[tz.Id] = tz;
			}
		}

		private static void InitForWindows()
		{
			using (Stream stream = typeof(TimeZoneHub).GetTypeInfo().Assembly.GetManifestResourceStream("RALROVO.Core.Nt.Time.CldrTimeZoneMapping.xml"))
			{
				XElement doc = XDocument.Load(stream).Element("supplementalData");
				// Each level is null-checked, so a resource without this element chain leaves the
				// map empty instead of throwing.
				if (doc != null)
				{
					doc = doc.Element("windowsZones");
				}
				if (doc != null)
				{
					doc = doc.Element("mapTimezones");
				}
				if (doc != null)
				{
					var invalidNames = new List<string>();

					foreach (XElement el in doc.Elements())
					{
						try
						{
							var tz = TimeZoneInfo.FindSystemTimeZoneById(el.Attribute("other").Value);
							// Splitting with an empty separator array splits on whitespace, so
							// type "A B" adds both A and B for one zone.
							foreach (var typeName in el.Attribute("type").Value.Split(Array.Empty<char>()))
							{
								m_TimeZoneDefinitions[typeName] = tz;
							}
						}
						catch
						{
							// If the lookup fails, the element's other attribute is recorded and
							// the element is skipped.
							invalidNames.Add(el.Attribute("other").Value);
						}
					}
					if (invalidNames.Count > 0)
					{
						m_UnknownTimeZones = invalidNames.ToArray();
					}
					else
					{
						m_UnknownTimeZones = null;
					}
				}
			}
		}

		public static TimeZoneInfo FindZone(string timeZoneId)
		{
			if (!m_TimeZoneDefinitions.TryGetValue(timeZoneId, out var timeZoneInfo))
			{
				// The message includes every known key.
				throw new ArgumentException($"Invalid time zone: {timeZoneId}; OS: {Environment.OSVersion.Platform}; Available timezones: {string.Join(";", m_TimeZoneDefinitions.Keys)}");
			}

			return timeZoneInfo;
		}

		public static string GetTimeZoneIdByWindowsZone(TimeZoneInfo tzi)
		{
			// Matches by Id, so every name mapped to a zone with that Id is a candidate.
			var matchingMapping = m_TimeZoneDefinitions
				.Where(i => i.Value.Id == tzi.Id);
			var matchingMappingArray = matchingMapping.ToArray();

			var preferredMatch = matchingMappingArray
				.Where(kvp => m_PreferredTimeZoneIds.Contains(kvp.Key)).ToArray();
			// Example: if names X and Europe/Berlin both match, Europe/Berlin is returned; with no
			// preferred name, the first name the dictionary enumerates wins.
			var kvpMatch = preferredMatch.Length > 0
				? preferredMatch.FirstOrDefault()
				: matchingMappingArray.FirstOrDefault();

			// A default KeyValuePair has a null Value, which signals that nothing matched.
			if (kvpMatch.Value == null)
			{
				throw new ArgumentException("Non existing TimeZoneInfo specified");
			}

			return kvpMatch.Key;
		}

		/// <summary>(375's daylight editor preselects the stored zone): FindZone without throwing; false for an unknown or no id.</summary>
		public static bool TryFindZone(string timeZoneId, out TimeZoneInfo timeZoneInfo)
		{
			timeZoneInfo = null;
			// A null id returns false up front, because Dictionary lookups throw on a null key.
			return timeZoneId != null && m_TimeZoneDefinitions.TryGetValue(timeZoneId, out timeZoneInfo);
		}

		public static bool ZoneExists(string timeZoneId)
		{
			return m_TimeZoneDefinitions.ContainsKey(timeZoneId);
		}

		public static TimeZoneInfo[] FindZonesStartingWith(string nameStart, int compareLength, bool ignoreCase)
		{
			List<TimeZoneInfo> list = new List<TimeZoneInfo>();
			foreach (KeyValuePair<string, TimeZoneInfo> kvp in m_TimeZoneDefinitions)
			{
				string code = kvp.Key;
				// Example: nameStart "Europe/Lon" with compareLength 6 matches every key starting
				// "Europe"; a key or nameStart shorter than compareLength never matches.
				if (code.Length >= compareLength && nameStart.Length >= compareLength && string.Compare(code, 0, nameStart, 0, compareLength, ignoreCase) == 0)
				{
					list.Add(kvp.Value);
				}
			}

			return list.ToArray();
		}
	}
}
